/*
 * Builds 2D shadow casters for the walls of a MapGrid, one box-shaped ShadowCaster2D for each
 * straight run of wall cells. GenerateShadowCasters scans the whole grid through DoGenerate in
 * three passes: vertical runs of two or more Wall cells, then horizontal runs of the Wall cells
 * still free, then horizontal runs of FacadeWall cells. Each cell a caster covers is marked in a
 * shared occupancy grid and listed in the caster's adapter. This lets RemoveShadowCasterAtPosition
 * find a caster by cell, free its cells and regenerate only its rectangle. Door casters are kept
 * in their own list and are switched on and off rather than rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    public class ShadowCastersGenerator
    {
        /// <summary>
        /// Links a spawned caster to the rectangle it was built from and to every in-bounds cell it
        /// covers; UpperLeft is the corner with the smaller X and Y.
        /// </summary>
        private class CasterAdapter
        {
            public ShadowCaster2D Caster;
            public List<CellPosition> OccupiedCells;
            
            public CellPosition UpperLeft;
            public CellPosition LowerRight;
        }
        
        private readonly List<CasterAdapter> _casters = new List<CasterAdapter>(50);
        private readonly List<CasterAdapter> _doorCasters = new List<CasterAdapter>(10);
        private Transform _castersRoot;
        private MapGrid _mapGrid;
        private MapRenderer _mapRenderer;
        private Vector2 _cellSize;
        /// <summary>
        /// True for each cell already covered by a caster; the horizontal Wall pass skips such
        /// cells so they are not covered a second time.
        /// </summary>
        private bool[,] _occupiedCells;

        public void GenerateShadowCasters(MapGrid mapGrid, MapRenderer mapRenderer, Transform castersRoot)
        {
            _castersRoot = castersRoot;
            _mapGrid = mapGrid;
            _mapRenderer = mapRenderer;
            _occupiedCells = new bool[_mapGrid.MaxWidth, _mapGrid.MaxHeight];
            // Fixed world size of one cell; wall caster boxes are whole multiples of it.
            _cellSize = new Vector2(0.28f, 0.28f);
            
            _casters.Clear();
            _doorCasters.Clear();
            
            // всё довольно просто: надо идти по клеткам и искать слева направо и сверху вниз клетки стен (не закрытых дверей)
            // если клетка не занята - то занимаем всю последовательность, пока стена не закончится
            // так последовательно создаём colliders для ShadowCaster2D
            DoGenerate(0 ,0, _mapGrid.MaxWidth - 1, _mapGrid.MaxHeight - 1);
        }

        /// <summary>
        /// Destroys the GameObject of every wall and door caster, empties both lists and drops the
        /// occupancy grid.
        /// </summary>
        public void Free()
        {
            _occupiedCells = null;
            
            foreach (var caster in _casters)
            {
                Object.Destroy(caster.Caster.gameObject);
            }
            _casters.Clear();
            
            foreach (var caster in _doorCasters)
            {
                Object.Destroy(caster.Caster.gameObject);
            }
            _doorCasters.Clear();
        }

        public void RemoveShadowCasterAtPosition(int x, int y)
        {
            // при взрыве или пробитии стены важно убрать коллиайдер стены входящий в след.
            // потом заново запускаем генерацию, обновляя стены вокруг пробитой.
            // сама пробитая убирается из кеша
            var caster = GetShadowCasterAtPosition(x, y);
            // Cells not covered by a wall caster, door cells included, are ignored.
            if (caster == null)
            {
                return;
            }

            // Freeing the cells first lets the regeneration below cover the remaining walls of
            // this run again.
            foreach (var cellPos in caster.OccupiedCells)
            {
                _occupiedCells[cellPos.X, cellPos.Y] = false;
            }
            
            _casters.Remove(caster);
            Object.Destroy(caster.Caster.gameObject);

            // Regeneration is limited to the removed caster's rectangle and reads the current cell
            // types, so the grid must already show the broken cell as a non-wall. Example: a
            // vertical caster (4,2)-(4,6) with (4,4) broken is rebuilt as (4,2)-(4,3) and
            // (4,5)-(4,6), and casters outside the rectangle stay untouched.
            DoGenerate(caster.UpperLeft.X, caster.UpperLeft.Y, caster.LowerRight.X, caster.LowerRight.Y);
        }

        public void DisableDoorShadowCasterAtPosition(int x, int y, bool enableCaster)
        {
            // т.к. двери не открывают всю тайл, они при открытии отрисовывают два тайла - стены с проёмом в виде уменьшенного коллизайдера
            // надо убрать двери с тайла и переключить во второй
            foreach (var caster in _doorCasters)
            {
                // Only the first door caster that covers the cell is switched; passing false
                // deactivates its object, so it casts no shadow but is not destroyed.
                for (int i = 0; i < caster.OccupiedCells.Count; i++)
                {
                    var cellPos = caster.OccupiedCells[i];
                    if (cellPos.X == x && cellPos.Y == y)
                    {
                        caster.Caster.gameObject.SetActive(enableCaster);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search through the cell list of every wall caster; door casters are not searched.
        /// </summary>
        private CasterAdapter GetShadowCasterAtPosition(int x, int y)
        {
            foreach (var caster in _casters)
            {
                for (int i = 0; i < caster.OccupiedCells.Count; i++)
                {
                    var cellPos = caster.OccupiedCells[i];
                    if (cellPos.X == x && cellPos.Y == y)
                    {
                        return caster;
                    }
                }
            }

            return null;
        }

        private void DoGenerate(int startX, int startY, int endX, int endY)
        {
            // нам надо начать с вертикальных стен - потому, что есть вариант прямоугольника стен после комнаты
            //  которые по стенкам, отличным от верхней и нижний останутся только в том случае, если они будут вертикальными
            //  так их можно будет адекватно сделать горизонтальными
            
            // старая версия - горизонтальные-вертикальные
            // new version - vertical-horizontal
            // первый блок по вертикали

            for (int x = startX; x <= endX; x++)
            {
                // Vertical pass: a run starts at a Wall cell and extends along the column, with
                // rising y, while the cells stay Wall, up to endY.
                for (int y = startY; y <= endY; y++)
                {
                    // Each visited cell gets its own coordinates written into X and Y as bytes,
                    // and the CellPositions passed to CreateShadowCaster are read back from them.
                    var cell = _mapGrid.GetCell(x, y);
                    cell.X = (byte)x;
                    cell.Y = (byte)y;

                    if (cell.Type != MapCellType.Wall)
                    {
                        continue;
                    }
                    
                    int foundY = y;
                    MapCell lastCell = cell;
                    for (int y1 = y; y1 <= endY; y1++)
                    {
                        var next = _mapGrid.GetCell(x, y1);
                        next.X = (byte)x;
                        next.Y = (byte)y1;
                        if (next.Type != MapCellType.Wall)
                        {
                            break;
                        }

                        foundY = y1;
                        lastCell = next;
                    }

                    // пропускаем сначала
                    if (foundY == y)
                    {
                        // A single Wall cell gets no vertical caster; it is left for the
                        // horizontal pass.
                        continue;
                    }

                    // The loop's own increment then also skips foundY + 1, which is the non-wall
                    // cell that ended the run or lies past endY.
                    y = foundY + 1;
                    CreateShadowCaster(new CellPosition(cell.X, cell.Y), new CellPosition(lastCell.X, lastCell.Y), Vector2.zero, true, true);
                }
            }

            // горизонтальный прогон - вторая часть
            for (int y = startY; y <= endY; y++)
            {
                // Horizontal pass: runs of Wall cells along a row stop at the first non-wall or
                // occupied cell, so they only cover walls that no vertical caster took; unlike the
                // vertical pass, single cells get a caster too.
                for (int x = startX; x <= endX; x++)
                {
                    var cell = _mapGrid.GetCell(x, y);
                    cell.X = (byte)x;
                    cell.Y = (byte)y;

                    if (cell.Type != MapCellType.Wall)
                    {
                        continue;
                    }

                    if (IsOccupied(cell.X, cell.Y))
                    {
                        continue;
                    }
                    
                    int foundX = x;
                    MapCell lastCell = cell;
                    for (int x1 = x; x1 <= endX; x1++)
                    {
                        var next = _mapGrid.GetCell(x1, y);
                        next.X = (byte)x1;
                        next.Y = (byte)y;
                        if (next.Type != MapCellType.Wall || IsOccupied(next.X, next.Y))
                        {
                            break;
                        }

                        foundX = x1;
                        lastCell = next;
                    }

                    // skip, начать с найденной найденной
                    x = foundX + 1;
                    CreateShadowCaster(new CellPosition(cell.X, cell.Y), new CellPosition(lastCell.X, lastCell.Y), Vector2.zero, true, true);
                }
            }
            
            // Facade pass: runs of FacadeWall cells along a row get casters with selfShadows off,
            // and no run starts on a cell whose y - 1 neighbour is a door or an opened door.
            for (int y = startY; y <= endY; y++)
            {
                for (int x = startX; x <= endX; x++)
                {
                    var cell = _mapGrid.GetCell(x, y);
                    cell.X = (byte)x;
                    cell.Y = (byte)y;

                    var verticalCell = _mapGrid.GetCell(x, y - 1, true); // ! true, может залезть на секцию соседнего чанка
                    if (verticalCell != null && (verticalCell.IsDoor || verticalCell.Type == MapCellType.OpenedDoor))
                    {
                        continue;
                    }
                        
                    if (cell.Type != MapCellType.FacadeWall)
                    {
                        continue;
                    }

                    int foundX = x;
                    MapCell lastCell = cell;
                    for (int x1 = x; x1 <= endX; x1++)
                    {
                        var next = _mapGrid.GetCell(x1, y);
                        next.X = (byte)x1;
                        next.Y = (byte)y;
                        if (next.Type != MapCellType.FacadeWall)
                        {
                            break;
                        }

                        foundX = x1;
                        lastCell = next;
                    }

                    // skip, начать с найденной найденной
                    x = foundX + 1;
                    CreateShadowCaster(new CellPosition(cell.X, cell.Y), new CellPosition(lastCell.X, lastCell.Y), Vector2.zero, true, false);
                }
            }
            
            // Every caster in the list, not only the new ones, gets one Update call here; the
            // temporary colliders destroyed in CreateShadowCaster are still present at this point,
            // because Unity defers Object.Destroy to the end of the frame.
            foreach (var caster in _casters)
            {
                caster.Caster.Update();
            }
        }

        /// <summary>
        /// Builds door casters with the same rectangle scan; it reads cell.X and cell.Y without
        /// setting them, so DoGenerate must have stamped those cells first.
        /// </summary>
        private void DoGenerateDoorShadows(int startX, int startY, int endX, int endY)
        {
            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    var cell = _mapGrid.GetCell(x, y);
                    
                    if (!cell.IsDoor)
                    {
                        continue;
                    }

                    var upperSegment = _mapGrid.GetCell(x, y + 1, true);
                    if (upperSegment.Type != MapCellType.FacadeWall)
                    {
                        // ! двери имеют высоту 2 тайла.
                        CreateDoorShadowCaster(new CellPosition(cell.X, cell.Y), new CellPosition(cell.X, cell.Y + 1), false, true, false);
                        // A door whose upper neighbour is not a facade wall spans this cell and
                        // the one above it, so y is advanced past the covered upper cell.
                        y++;
                    }
                    else
                    {
                        CreateDoorShadowCaster(new CellPosition(cell.X, cell.Y), new CellPosition(cell.X, cell.Y), true, true, false);
                    }
                }
            }
            
            foreach (var caster in _doorCasters)
            {
                caster.Caster.Update();
            }
        }

        /// <summary>
        /// Creates one wall caster GameObject under the casters root, centred between the world
        /// positions of the run's two end cells, minus the offset, and records it together with its
        /// cells.
        /// </summary>
        private void CreateShadowCaster(CellPosition upperLeft, CellPosition lowerRight, Vector2 offset, bool castsShadows, bool selfShadows)
        {
            var newCasterGameObject = new GameObject("shadow_caster");
            newCasterGameObject.transform.SetParent(_castersRoot, true);
            
            var posWorldLeft = _mapRenderer.ConvertPosToWorld(upperLeft, Vector2.zero);
            var posWorldRight = _mapRenderer.ConvertPosToWorld(lowerRight, Vector2.zero);
            var midPosWorld = Vector3.Lerp(posWorldLeft, posWorldRight, 0.5f);

            // вот именно тут происходит почти вся разница с теми, что визуально обозначают тайлы
            newCasterGameObject.transform.position = new Vector3(midPosWorld.x - offset.x, midPosWorld.y - offset.y, midPosWorld.z);
            
            // Example: a run from (3,5) to (3,8) gives 1 x-block and 4 y-blocks, so the box is
            // 0.28 by 1.12.
            var xBlocks = Mathf.Max(1, (1 + (lowerRight.X - upperLeft.X)));
            var yBlocks = Mathf.Max(1, (1 + (lowerRight.Y - upperLeft.Y)));
            
            ShadowCaster2D newCaster;
            
            // The BoxCollider2D is sized to the run before ShadowCaster2D is added, and is then
            // destroyed, so it does not stay on the caster object.
            var collider = newCasterGameObject.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(_cellSize.x * xBlocks, _cellSize.y * yBlocks);
            newCaster = newCasterGameObject.AddComponent<ShadowCaster2D>();
            newCaster.castsShadows = castsShadows;
            newCaster.selfShadows = selfShadows;
            newCasterGameObject.AddComponent<ShadowCasterCuller>();

            Object.Destroy(collider);

            var adapter = new CasterAdapter
            {
                Caster = newCaster,
                OccupiedCells = new List<CellPosition>(5),
                UpperLeft = upperLeft,
                LowerRight = lowerRight
            };
            for (int k = upperLeft.X; k <= lowerRight.X; k++)
            {
                for (int l = upperLeft.Y; l <= lowerRight.Y; l++)
                {
                    // Cells beyond the grid's width or height are left out of both the occupancy
                    // grid and the cell list.
                    if (k >= _mapGrid.MaxWidth || l >= _mapGrid.MaxHeight)
                    {
                        continue;
                    }
                    _occupiedCells[k, l] = true;
                    adapter.OccupiedCells.Add(new CellPosition(k, l));
                }
            }
            
            _casters.Add(adapter);
        }

        /// <summary>
        /// Door variant: with isVertical the box is a thin strip, 0.24 of a cell wide and two cells
        /// tall, raised half a cell; otherwise it is one cell square, whatever the span. The result
        /// goes to the door list that DisableDoorShadowCasterAtPosition toggles.
        /// </summary>
        private void CreateDoorShadowCaster(CellPosition upperLeft, CellPosition lowerRight, bool isVertical, bool castsShadows, bool selfShadows)
        {
            var newCasterGameObject = new GameObject("door_shadow_caster");
            newCasterGameObject.transform.SetParent(_castersRoot, true);
            
            var posWorldLeft = _mapRenderer.ConvertPosToWorld(upperLeft, Vector2.zero);
            var posWorldRight = _mapRenderer.ConvertPosToWorld(lowerRight, Vector2.zero);
            var midPosWorld = Vector3.Lerp(posWorldLeft, posWorldRight, 0.5f);

            if (isVertical)
            {
                // двери закрывают два тайла - чтобы позиционировать корректно их надо отмасштабировать
                newCasterGameObject.transform.position = new Vector3(midPosWorld.x, midPosWorld.y + _cellSize.y / 2f, midPosWorld.z);
            }
            else
            {
                newCasterGameObject.transform.position = new Vector3(midPosWorld.x, midPosWorld.y, midPosWorld.z);
            }
            
            var xBlocks = Mathf.Max(1, 1 + (lowerRight.X - upperLeft.X));
            var yBlocks = Mathf.Max(1, 1 + (lowerRight.Y - upperLeft.Y));
            
            ShadowCaster2D newCaster;
            var collider = newCasterGameObject.AddComponent<BoxCollider2D>();
            
            collider.size = new Vector2(_cellSize.x * xBlocks, _cellSize.y * yBlocks);
            if (isVertical)
            {
                // With a 0.28 cell this strip is about 0.067 wide and 0.56 tall.
                collider.size = new Vector2(_cellSize.x * 0.24f, _cellSize.y * 2f);
            }
            else
            {
                collider.size = new Vector2(_cellSize.x , _cellSize.y );
            }
            
            newCaster = newCasterGameObject.AddComponent<ShadowCaster2D>();
            newCaster.castsShadows = castsShadows;
            newCaster.selfShadows = selfShadows;
            newCasterGameObject.AddComponent<ShadowCasterCuller>();

            Object.Destroy(collider);

            var casterAdapter = new CasterAdapter
            {
                Caster = newCaster,
                OccupiedCells = new List<CellPosition>(2),
                UpperLeft = upperLeft,
                LowerRight = lowerRight
            };
            
            for (int k = upperLeft.X; k <= lowerRight.X; k++)
            {
                for (int l = upperLeft.Y; l <= lowerRight.Y; l++)
                {
                    if (k >= _mapGrid.MaxWidth || l >= _mapGrid.MaxHeight)
                    {
                        continue;
                    }
                    
                    _occupiedCells[k, l] = true;
                    casterAdapter.OccupiedCells.Add(new CellPosition(k, l));
                }
            }
            
            _doorCasters.Add(casterAdapter);
        }
        
        /// <summary>
        /// Callers pass coordinates inside the grid, and the occupancy array has the same size as
        /// the grid.
        /// </summary>
        private bool IsOccupied(int x, int y) => _occupiedCells[x, y];
    }
}
