/*
 * Prepares and queries a MapGrid for gameplay. After load, cells get health from their tileset's
 * transformation record, facade walls are linked to the walls above them, and floor cells next to
 * doors get door links. A breadth-first flood from the level start then marks the cells the player
 * can reach. Spawn searches for mines and for Baron or Capsule placements combine that
 * reachability flag with creature, item and obstacle lookups, so ReachableCellFlag and
 * IsObjBlockPass should be current before searching. Other helpers refresh line of sight and
 * visibility, rebuild obstacle blocking flags, and raycast under the mouse for a selectable
 * obstacle or creature.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;


namespace MELLAFEN
{
    public static class MapSystem
    {
        /// <summary>
        /// Reusable hit buffer for RaycastUnderCursor, so each raycast needs no new list. It is
        /// cleared before and after each use, so no hits carry over from one call to the next.
        /// </summary>
        private static List<RaycastHit2D> _hitsCache = new List<RaycastHit2D>(10);

        /// <summary>
        /// Sets how strict IsCellValid is. Baron keeps only the base checks. Capsule also rejects
        /// cells with items, corpse storage or nearby doors, elevators or ladders, and cells closed
        /// in on more than one side.
        /// </summary>
        public enum ValidCellRule
        {
            Baron,
            Capsule
        }

        /// <summary>
        /// Walks the full MaxWidth by MaxHeight area and sets the starting health of each floor,
        /// wall, facade wall and low-ground cell from the transformation record of its tileset.
        /// Other cell types keep the health they already had.
        /// </summary>
        public static void FillMapWithHealth(MapGrid mapGrid)
        {
            for (int x = 0; x < mapGrid.MaxWidth; x++)
            {
                for (int y = 0; y < mapGrid.MaxHeight; y++)
                {
                    var cell = mapGrid.GetCell(x, y, false);
                    if (cell.Type == MapCellType.Floor ||
                        cell.Type == MapCellType.Wall ||
                        cell.Type == MapCellType.FacadeWall ||
                        cell.Type == MapCellType.LowGround)
                    {
                        // При инициализации карты, заполняем поле сообщением, которое определяет сколько здоровья у клетки в зависимости от tilesetId
                        var tileset = Data.Tilesets.GetByShortId(cell.GetTilesetId());
                        // Records are looked up by tileset name. A tileset with no record leaves
                        // the cell's health untouched instead of failing.
                        var transformationRecord = Data.TileTransformation.GetRecord(tileset.name);
                        if (transformationRecord != null)
                        {
                            cell.health = transformationRecord.Health;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes each cell's own grid coordinates, then resolves its wall links. The per-cell
        /// overload reads cell.X and cell.Y, so the coordinates must be written first, as they are
        /// here.
        /// </summary>
        public static void CheckLinkedWalls(MapGrid mapGrid)
        {
            for (int x = 0; x < mapGrid.MaxWidth; x++)
            {
                for (int y = 0; y < mapGrid.MaxHeight; y++)
                {
                    var cell = mapGrid.GetCell(x, y, false);
                    // Coordinates are stored as bytes, so in-range values are 0 to 255 on each
                    // axis; larger indices would wrap.
                    cell.X = (byte)x;
                    cell.Y = (byte)y;
                    CheckLinkedWalls(mapGrid, cell);
                }
            }
        }

        /// <summary>
        /// For a facade wall, stores the cells at Y + 1 directly above, above-left and above-right
        /// as its linked walls. Each link is null when that neighbour is missing or is not a Wall,
        /// since the property pattern also rejects null. Other cell types are left as they are.
        /// </summary>
        public static void CheckLinkedWalls(MapGrid mapGrid, MapCell cell)
        {
            if (cell.Type == MapCellType.FacadeWall)
            {
                var cellAbove = mapGrid.GetCell(cell.X, cell.Y + 1);
                var cellAboveL = mapGrid.GetCell(cell.X - 1, cell.Y + 1);
                var cellAboveR = mapGrid.GetCell(cell.X + 1, cell.Y + 1);

                cell.LinkedWall = cellAbove is { Type: MapCellType.Wall } ? cellAbove : null;
                cell.LinkedWallLeft = cellAboveL is { Type: MapCellType.Wall } ? cellAboveL : null;
                cell.LinkedWallRight = cellAboveR is { Type: MapCellType.Wall } ? cellAboveR : null;
            }
        }

        /// <summary>
        /// Runs SetLinkedDoors at the position of each door in the obstacle collection.
        /// </summary>
        public static void CheckAllLinkedDoors(MapGrid mapGrid, MapObstacles mapObstacles)
        {
            foreach (var door in mapObstacles.Doors)
            {
                SetLinkedDoors(mapGrid, door.MapObstacle.Position);
            }
        }

        /// <summary>
        /// Gives each of the door's four orthogonal floor neighbours a reference to the door cell,
        /// stored under the direction the door lies in from that neighbour. Example: a door at
        /// (5,5) makes (4,5) store it as LinkedDoorRightCell and (6,5) store it as
        /// LinkedDoorLeftCell. Neighbours that are missing or not floor are skipped.
        /// </summary>
        public static void SetLinkedDoors(MapGrid mapGrid, CellPosition doorPos)
        {
            var doorCell = mapGrid.GetCell(doorPos);

            // The neighbour at Y - 1 receives the up link and the one at Y + 1 the down link.
            var cellAbove = mapGrid.GetCell(doorPos.X, doorPos.Y - 1);
            var cellBellow = mapGrid.GetCell(doorPos.X, doorPos.Y + 1);
            var cellLeft = mapGrid.GetCell(doorPos.X - 1, doorPos.Y);
            var cellRight = mapGrid.GetCell(doorPos.X + 1, doorPos.Y);

            if (cellAbove != null && cellAbove.IsFloor)
            {
                cellAbove.LinkedDoorUpCell = doorCell;
            }

            if (cellBellow != null && cellBellow.IsFloor)
            {
                cellBellow.LinkedDoorDownCell = doorCell;
            }

            if (cellLeft != null && cellLeft.IsFloor)
            {
                cellLeft.LinkedDoorRightCell = doorCell;
            }

            if (cellRight != null && cellRight.IsFloor)
            {
                cellRight.LinkedDoorLeftCell = doorCell;
            }
        }


        /// <summary>
        /// Recomputes the player's line of sight from position, facing direction, look angle and
        /// LOS level, then recalculates what on the map is visible. ignoreLosCalcDirection goes
        /// straight to UpdateLos. The only difference from RefreshLosAngle is the door draw-order
        /// refresh.
        /// </summary>
        public static void RefreshFogAndMinimap(MapController mapController, Creatures creatures, ItemsOnFloor itemsOnFloor,
            MapObstacles mapObstacles, MapRenderer mapRenderer,
            MapEntities mapEntities, MapGrid mapGrid, FireController fireController, Visibilities visibilities, bool ignoreLosCalcDirection = false)
        {
            mapController.UpdateLos(creatures.Player.CreatureData.Position,
                CellPosition.DirectionToVec2(creatures.Player.CreatureData.LookDirection),
                creatures.Player.CreatureData.LookAngle, creatures.Player.CreatureData.GetLosLevel(),
                ignoreLosCalcDirection);
            // Door draw order is refreshed after the LOS update and before the visibility pass.
            foreach (var door in mapObstacles.Doors)
            {
                door.RefreshDrawOrder();
            }

            VisibilitySystem.UpdateVisibility(itemsOnFloor, creatures, mapObstacles, mapRenderer, mapGrid, mapEntities, fireController, visibilities);
        }

        /// <summary>
        /// Runs the same LOS and visibility pass as RefreshFogAndMinimap but leaves door draw order
        /// alone. Its parameters put mapObstacles before itemsOnFloor, in the reverse order of that
        /// method.
        /// </summary>
        public static void RefreshLosAngle(MapController mapController, Creatures creatures,
            MapObstacles mapObstacles, ItemsOnFloor itemsOnFloor, MapRenderer mapRenderer,
            MapEntities mapEntities, MapGrid mapGrid, FireController fireController, Visibilities visibilities, bool ignoreLosCalcDirection = false)
        {
            mapController.UpdateLos(creatures.Player.CreatureData.Position,
                CellPosition.DirectionToVec2(creatures.Player.CreatureData.LookDirection),
                creatures.Player.CreatureData.LookAngle, creatures.Player.CreatureData.GetLosLevel(),
                ignoreLosCalcDirection);
            VisibilitySystem.UpdateVisibility(itemsOnFloor, creatures, mapObstacles, mapRenderer, mapGrid, mapEntities, fireController, visibilities);
        }

        /// <summary>
        /// Rebuilds IsObjBlockPass for the whole grid in two passes. Every cell is cleared first,
        /// then each occupying obstacle sets the flag on its occupied cells. Clearing first means
        /// an obstacle that moved, or no longer occupies, leaves no stale blocked cells behind.
        /// </summary>
        public static void RefreshMapObstacleOccupation(MapGrid mapGrid, MapObstacles mapObstacles)
        {
            for (int x = 0; x < mapGrid.MaxWidth; x++)
            {
                for (int y = 0; y < mapGrid.MaxHeight; y++)
                {
                    mapGrid.GetCell(x, y).IsObjBlockPass = false;
                }
            }

            foreach (var mapObstacle in mapObstacles.Obstacles)
            {
                if (mapObstacle.Occupy)
                {
                    foreach (var pos in mapObstacle.OccupiedCells)
                    {
                        var mapCell = mapGrid.GetCell(pos);
                        // Occupied positions that return no cell are skipped.
                        if (mapCell != null)
                        {
                            mapCell.IsObjBlockPass = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds what the mouse points at by a zero-length raycast at the cursor's world position,
        /// walking the hits in the order returned. An obstacle qualifies if it is interactable or
        /// has positive ObstacleHealth, unless it is a door that MapObstacleSystem rejects for
        /// interaction. A creature qualifies if the player sees it and it is alive. The first hit
        /// giving either ends the loop; if none does, both outputs are null.
        /// </summary>
        public static void RaycastUnderCursor(GameCamera gameCamera, Creatures creatures, ItemsOnFloor itemsOnFloor, MapObstacles mapObstacles,
            MapEntities mapEntities,
            out MapObstacle mapObj, out Creature creature)
        {
            _hitsCache.Clear();

            var cf = new ContactFilter2D();
            // With a zero direction, the cast reports colliders overlapping the cursor point.
            // hitsCount says how many buffer entries are valid.
            var hitsCount = Physics2D.Raycast(gameCamera.Camera.ScreenToWorldPoint(Input.mousePosition),
                Vector2.zero, cf.NoFilter(), _hitsCache, Mathf.Infinity);

            mapObj = null;
            creature = null;

            for (var i = 0; i < hitsCount; i++)
            {
                var hit = _hitsCache[i];
                // The obstacle is looked up first on the collider's parent and then on the hit
                // transform's parent. These differ when the collider belongs to a rigidbody on
                // another object.
                var obstacle = hit.collider.transform.parent != null
                    ? hit.collider.transform.parent.GetComponent<MapObstacle>()
                    : null;

                var creatureView = hit.collider.GetComponent<Creature3dView>();

                var tr = hit.transform;

                // Both results are reset for every hit, so only the hit that ends the loop
                // contributes.
                mapObj = null;
                creature = null;

                if (obstacle == null && tr.parent != null)
                {
                    obstacle = tr.parent.GetComponent<MapObstacle>();
                }

                if (obstacle != null)
                {
                    // A destructible obstacle that still has health counts even when it is not
                    // interactable.
                    if (obstacle.Interactable || (obstacle.ObstacleHealth != null && obstacle.ObstacleHealth.Health > 0))
                    {
                        mapObj = obstacle;
                    }
                }
                else
                {
                    mapObj = null;
                }

                // Если под курсором дверь, но по какой-то причине её нельзя «выделить» и открыть, проигнорируем это (особо актуально для дверей лифтов и стен с ними соединённых)
                if (obstacle != null && obstacle.Door != null && !MapObstacleSystem.IsValidDoorPositionToInteract(creatures, itemsOnFloor, mapEntities, mapObstacles, obstacle))
                {
                    mapObj = null;
                }

                // Only a collider carrying a Creature3dView counts as a creature hit. The Creature
                // component is then taken from the hit transform's parent.
                if (creatureView == null || tr.parent == null)
                {
                    creature = null;
                }
                else
                {
                    var creature1 = tr.parent.GetComponent<Creature>();
                    // Creatures the player does not see, or dead ones, are ignored, so hovering
                    // does not reveal them.
                    if (creature1 != null && creature1.IsSeenByPlayer && creature1.CreatureData.Health.Alive)
                    {
                        creature = creature1;
                    }
                    else
                    {
                        creature = null;
                    }
                }

                // If one hit gives both an obstacle and a creature, both are returned together.
                if (mapObj != null || creature != null)
                {
                    break;
                }
            }

            // Cleared again so the shared buffer holds no collider references between calls.
            _hitsCache.Clear();
        }

        /// <summary>
        /// Recomputes one cell's Obj pass-condition bit: it is cleared, then set again if any
        /// occupying obstacle covers the position. Then the pathfinder marks the position dirty. If
        /// the position has no cell, the method returns early and the pathfinder is not touched.
        /// Unlike RefreshMapObstacleOccupation, this edits PassConditionMask, not IsObjBlockPass.
        /// </summary>
        public static void RefreshMapObstacleCellOccupation(MapGrid mapGrid, MapObstacles mapObstacles,
            Pathfinder pathfinder, CellPosition pos)
        {
            var mapCell = mapGrid.GetCell(pos);
            if (mapCell == null) return;

            mapCell.PassConditionMask &= ~ObstacleType.Obj;
            foreach (var mapObstacle in mapObstacles.Obstacles)
            {
                if (mapObstacle.Occupy)
                {
                    if (mapObstacle.IsOccupyCell(pos))
                    {
                        mapCell.PassConditionMask |= ObstacleType.Obj;
                        // One covering obstacle is enough to set the bit, so the search stops at
                        // the first.
                        break;
                    }
                }
            }

            pathfinder.SetDirtyAt(pos);
        }

        /// <summary>
        /// Picks a random mine cell. It must be a reachable floor cell, not blocked by an object,
        /// with no floor items and no map entity, and with no creature on it or on any of its eight
        /// neighbours. Up to 1000 attempts are made. Each tests a random cell, then every cell to
        /// its right on the same row. Returns true with the position, or false with
        /// CellPosition.Zero.
        /// </summary>
        public static bool FindMineSpawnPos(MapGrid mapGrid, Creatures creatures, ItemsOnFloor itemsOnFloor,
            MapEntities entities, out CellPosition position)
        {
            bool IsValidCell(MapCell cell)
            {
                return cell.Type == MapCellType.Floor &&
                       cell.ReachableCellFlag &&
                       //без этой проверки на мине появляется задевающий её предмет - только это требование как будто в VOID не выполняется
                       //при этом с резистом к ней атака тоже рассчитывается, но отображается “Miss” 
                       !cell.IsObjBlockPass &&
                       itemsOnFloor.IsEmpty(cell.X, cell.Y) &&
                       (creatures.GetCreature(cell.X, cell.Y) == null &&
                        creatures.GetCreature(cell.X - 1, cell.Y - 1) == null &&
                        creatures.GetCreature(cell.X - 1, cell.Y) == null &&
                        creatures.GetCreature(cell.X - 1, cell.Y + 1) == null &&
                        creatures.GetCreature(cell.X, cell.Y - 1) == null &&
                        creatures.GetCreature(cell.X, cell.Y + 1) == null &&
                        creatures.GetCreature(cell.X + 1, cell.Y - 1) == null &&
                        creatures.GetCreature(cell.X + 1, cell.Y) == null &&
                        creatures.GetCreature(cell.X + 1, cell.Y + 1) == null &&
                        entities.Get(cell.X, cell.Y) == null);
            }

            // One attempt can scan most of a row. Example: on a 40-wide map, a pick at x = 10 also
            // tests x = 11 through 39 on that row before the next random pick.
            var attempts = 1000;
            var found = false;
            var foundPosition = CellPosition.Zero;
            while (attempts > 0)
            {
                // Integer Random.Range excludes its upper bound, so picks fall in 1 to MaxWidth -
                // 2 and 1 to MaxHeight - 2. The row scan afterwards can still reach x = MaxWidth -
                // 1.
                var randomX = Random.Range(1, mapGrid.MaxWidth - 1);
                var randomY = Random.Range(1, mapGrid.MaxHeight - 1);
                if (IsValidCell(mapGrid.GetCell(randomX, randomY)))
                {
                    foundPosition = new CellPosition(randomX, randomY);
                    found = true;
                    break;
                }

                for (var x = randomX + 1; x < mapGrid.MaxWidth; x++)
                {
                    if (IsValidCell(mapGrid.GetCell(x, randomY)))
                    {
                        foundPosition = new CellPosition(x, randomY);
                        found = true;
                        break;
                    }
                }

                if (found) break;

                attempts--;
            }

            if (found)
            {
                position = foundPosition;
                return true;
            }

            position = CellPosition.Zero;
            return false;
        }


        /// <summary>
        /// Runs the same random pick and row scan as FindMineSpawnPos, but judges cells with
        /// IsCellValid under the given rule. A cell must lie farther from the player than
        /// minRadiusInCells, 15 by default. After 1000 failed attempts it logs an error and returns
        /// false with CellPosition.Zero.
        /// </summary>
        public static bool FindBaronSpawnPos(MapGrid mapGrid, Creatures creatures, ItemsOnFloor itemsOnFloor, MapObstacles mapObstacles, out CellPosition position, int minRadiusInCells = 15, ValidCellRule validCellRule = ValidCellRule.Baron)
        {
            var attempts = 1000;
            var found = false;
            var foundPosition = CellPosition.Zero;
            while (attempts > 0)
            {
                var randomX = Random.Range(1, mapGrid.MaxWidth - 1);
                var randomY = Random.Range(1, mapGrid.MaxHeight - 1);

                var randomCell = mapGrid.GetCell(randomX, randomY);
                // IsCellValid rejects cells at distance less than or equal to the radius, so even
                // a radius of 0 excludes the player's own cell.
                if (IsCellValid(mapGrid, creatures, itemsOnFloor, mapObstacles, randomCell, minRadiusInCells, validCellRule))
                {
                    foundPosition = new CellPosition(randomX, randomY);
                    found = true;
                    break;
                }

                for (var x = randomX + 1; x < mapGrid.MaxWidth; x++)
                {
                    randomCell = mapGrid.GetCell(x, randomY);

                    if (IsCellValid(mapGrid, creatures, itemsOnFloor, mapObstacles, randomCell, minRadiusInCells, validCellRule))
                    {
                        foundPosition = new CellPosition(x, randomY);
                        found = true;
                        break;
                    }
                }

                if (found) break;

                attempts--;
            }

            if (found)
            {
                position = foundPosition;
                return true;
            }

            position = CellPosition.Zero;
            Debug.LogError("Failed find position for baron.");
            return false;
        }

        /// <summary>
        /// Clears the list, then adds every Floor cell within radius of the center by
        /// CellPosition.Distance, scanning the square that bounds that radius. Cells that return
        /// null are skipped. Occupancy and reachability are not checked. Example: center (10,10)
        /// and radius 2 scan x and y from 8 to 12.
        /// </summary>
        public static void GetValidFloorPositionsInRadius(List<CellPosition> validSpawnPositions, MapGrid mapGrid, CellPosition centerPosition, int radius)
        {
            validSpawnPositions.Clear();

            int minX = centerPosition.X - radius;
            int maxX = centerPosition.X + radius;
            int minY = centerPosition.Y - radius;
            int maxY = centerPosition.Y + radius;

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    var pos = new CellPosition(x, y);
                    if (CellPosition.Distance(centerPosition, pos) <= radius)
                    {
                        var cell = mapGrid.GetCell(x, y);
                        if (cell != null && cell.Type == MapCellType.Floor && !validSpawnPositions.Contains(pos))
                        {
                            validSpawnPositions.Add(pos);
                        }
                    }
                }
            }
        }

        /*
         * Получение списка доступных позиций для спавна в указанном диапазоне
         */
        public static void GetValidSpawnPositionsInRadius(List<CellPosition> validSpawnPositions, MapGrid mapGrid, Creatures creatures,
            ItemsOnFloor itemsOnFloor, MapObstacles mapObstacles, CellPosition centerPosition, int minRad, int maxRad, ValidCellRule validCellRule)
        {
            // Clears the list, then scans the square of side 2·maxRad + 1 around the center. It
            // keeps cells whose distance falls in [minRad, maxRad], inclusive at both ends, and
            // that pass IsCellValid under the given rule. The player-distance limit passed to
            // IsCellValid is 0, so that check excludes only the player's own cell.
            validSpawnPositions.Clear();

            int minX = centerPosition.X - maxRad;
            int maxX = centerPosition.X + maxRad;
            int minY = centerPosition.Y - maxRad;
            int maxY = centerPosition.Y + maxRad;

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    var pos = new CellPosition(x, y);
                    var dist = CellPosition.Distance(centerPosition, pos);
                    if (dist >= minRad && dist <= maxRad)
                    {
                        var cell = mapGrid.GetCell(x, y);
                        if (cell != null && IsCellValid(mapGrid, creatures, itemsOnFloor, mapObstacles, cell, 0, validCellRule))
                        {
                            validSpawnPositions.Add(pos);
                        }
                    }
                }
            }
        }

        /*
         * Проверяем находятся ли позиции друг возле друга
         */
        public static bool IsAdjacent(CellPosition pos1, CellPosition pos2)
        {
            // Compares each axis separately: true when the positions differ by at most one on
            // each. Diagonal neighbours and identical positions both return true.
            return Math.Abs(pos1.X - pos2.X) <= 1 && Math.Abs(pos1.Y - pos2.Y) <= 1;
        }

        /*
         * Помечаем клетки как доступные для игрока.
         * Волной проходимся BFS от стартовой клетки через все проходимые ячейки.
         */
        public static void MarkReachableCells(MapGrid mapGrid, MapObstacles mapObstacles, MapMetadata mapMetadata)
        {
            // Takes the start before any flag is reset. When no entry, elevator, ladder or shuttle
            // is found, GetStartCell logs an error and returns CellPosition.Zero.
            var startPos = GetStartCell(mapGrid, mapObstacles, mapMetadata);

            // Clears every reachable flag and writes each cell's coordinates, which the flood and
            // the spawn checks read.
            for (int x = 0; x < mapGrid.MaxWidth; x++)
            {
                for (int y = 0; y < mapGrid.MaxHeight; y++)
                {
                    var cell = mapGrid.GetCell(x, y, false);
                    cell.ReachableCellFlag = false;
                    cell.X = (byte)x;
                    cell.Y = (byte)y;
                }
            }

            // Floods from the start with markValue true and ignoreSpecialFlag true. Cells with
            // special flags, door flags among them, are then marked and expanded like any floor
            // cell.
            IdentifyAvailableCells(new List<CellPosition>() { startPos }, mapGrid, mapObstacles, true, true, true);

            // The arrival cells of elevators, ladders and shuttles are unmarked afterwards, so
            // spawn searches that require ReachableCellFlag skip them.
            var specialSpawnPositions = GetPlayerSpawnPositions(mapObstacles);
            foreach (var mapCell in specialSpawnPositions)
            {
                var cell = mapGrid.GetCell(mapCell);
                if (cell != null)
                {
                    cell.ReachableCellFlag = false;
                }
            }
        }

        public static void CalculateObstaclesExposedCells(MapObstacles mapObstacles)
        {
            foreach (var mapObstacle in mapObstacles.Obstacles)
            {
                mapObstacle.CalculateExposedCells();
            }
        }

        /// <summary>
        /// Runs every grid cell's one-wide-corridor calculation against the whole grid. Null cells
        /// are skipped.
        /// </summary>
        public static void CalculateOneWideCorridors(MapGrid mapGrid)
        {
            for (int x = 0; x < mapGrid.MaxWidth; x++)
            {
                for (int y = 0; y < mapGrid.MaxHeight; y++)
                {
                    var cell = mapGrid.GetCell(x, y);
                    if (cell != null)
                    {
                        cell.CalculateIsOneWideCorridor(mapGrid);
                    }
                }
            }
        }

        /// <summary>
        /// Collects each reachable, unflagged cell in the 3×3 block around every cell the obstacle
        /// occupies. It then floods from those cells, setting ReachableCellFlag to false. The flood
        /// respects special flags, so it stops at door cells and other flagged cells. It also stops
        /// at non-floor cells, limiting the clearing to the area joined to the obstacle.
        /// </summary>
        public static void MarkRoomUnreachable(MapGrid mapGrid, MapObstacles obstacles, MapObstacle obstacle)
        {
            var startPointCells = new List<CellPosition>();
            foreach (var cell in obstacle.OccupiedCells)
            {
                for (int rx = cell.X - 1; rx <= cell.X + 1; rx++)
                {
                    for (int ry = cell.Y - 1; ry <= cell.Y + 1; ry++)
                    {
                        var mapCell = mapGrid.GetCell(rx, ry);
                        var roomEntry = new CellPosition(rx, ry);
                        // The Contains check avoids duplicates, since the 3×3 blocks of
                        // neighbouring occupied cells overlap.
                        if (mapCell != null && mapCell.ReachableCellFlag &&
                            mapCell.specialFlag == MapCellSpecialFlag.None && !startPointCells.Contains(roomEntry))
                        {
                            startPointCells.Add(roomEntry);
                        }
                    }
                }
            }

            IdentifyAvailableCells(startPointCells, mapGrid, obstacles, false, false);
        }

        /// <summary>
        /// Appends to outputList the floor cells connected to startPos without crossing flagged
        /// cells. doMark is false, so ReachableCellFlag stays unchanged. The list is not cleared
        /// first.
        /// </summary>
        public static void GetRoomWalkableCells(MapGrid mapGrid, MapObstacles mapObstacles, CellPosition startPos, List<MapCell> outputList)
        {
            IdentifyAvailableCells(new List<CellPosition>() { startPos }, mapGrid, mapObstacles, false, false, false, outputList);
        }

        public static bool IsBlockedByDoor(MapGrid mapGrid, CellPosition cellPos)
        {
            return IsBlockedByDoor(mapGrid, cellPos.X, cellPos.Y);
        }

        public static bool IsBlockedByDoor(MapGrid mapGrid, int x, int y)
        {
            return IsBlockedByDoor(mapGrid.GetCell(x, y));
        }

        /// <summary>
        /// True only for the BlockedDoor and ClosedDoor flags. A null cell returns false.
        /// </summary>
        public static bool IsBlockedByDoor(MapCell cell)
        {
            if (cell == null) return false;
            return cell.specialFlag == MapCellSpecialFlag.BlockedDoor || cell.specialFlag == MapCellSpecialFlag.ClosedDoor;
        }

        /// <summary>
        /// Spawn test shared by the spawn searches. Every rule needs a reachable Floor or LowGround
        /// cell with no creature and no object block, lying farther than minRadiusToPlayer from the
        /// player. Capsule also needs an empty floor and no corpse storage on the cell. No door,
        /// elevator or ladder may stand in the 3×3 block, and at most one orthogonal side may be a
        /// bad neighbour.
        /// </summary>
        private static bool IsCellValid(MapGrid mapGrid, Creatures creatures, ItemsOnFloor itemsOnFloor,
            MapObstacles mapObstacles, MapCell cell, int minRadiusToPlayer, ValidCellRule validRule)
        {
            // A neighbour is good when it exists, has no object block, has no special flag and has
            // the same type as the tested cell. A Floor cell beside LowGround therefore counts it
            // as a bad side.
            bool IsValidNeighbor(int x, int y)
            {
                var cellN = mapGrid.GetCell(x, y);
                if (cellN == null || cellN.IsObjBlockPass ||
                    cellN.specialFlag != MapCellSpecialFlag.None ||
                    cellN.Type != cell.Type)
                    return false;
                else
                    return true;
            }

            if (cell.Type != MapCellType.Floor && cell.Type != MapCellType.LowGround) // no walls or pits
                return false;

            if (!cell.ReachableCellFlag)
                return false;

            // ячейки занятые монстрами плохие
            if (creatures.GetCreature(cell.X, cell.Y) != null)
                return false;

            if (CellPosition.Distance(creatures.Player.CreatureData.Position, new CellPosition(cell.X, cell.Y)) <= minRadiusToPlayer)
                return false;

            if (cell.IsObjBlockPass)
                return false;

            if (validRule is ValidCellRule.Capsule)
            {
                // ячейки с предметами, нельзя ставить возле дверей и тд
                if (!itemsOnFloor.IsEmpty(cell.X, cell.Y))
                    return false;

                var obstacle = mapObstacles.Get(cell.X, cell.Y);
                if (obstacle != null && obstacle.CorpseStorage != null)
                    return false;

                for (int i = cell.X - 1; i <= cell.X + 1; i++)
                for (int j = cell.Y - 1; j <= cell.Y + 1; j++)
                {
                    var other = mapObstacles.Get(i, j);
                    if (other != null)
                    {
                        if (other.Door != null || other.Elevator != null || other.Ladder != null)
                            return false;
                    }
                }

                // Example: a floor cell with a wall on its left and open floor on the other three
                // sides has count 1 and passes. A corridor cell with walls on both left and right
                // has count 2 and is rejected.
                int count = 0;
                if (!IsValidNeighbor(cell.X - 1, cell.Y)) count++;
                if (!IsValidNeighbor(cell.X + 1, cell.Y)) count++;
                if (!IsValidNeighbor(cell.X, cell.Y - 1)) count++;
                if (!IsValidNeighbor(cell.X, cell.Y + 1)) count++;

                if (count > 1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Picks where the reachability flood starts: the first level entry, if it returns a cell.
        /// Otherwise it takes the spawn cell of the first elevator, ladder or shuttle obstacle, in
        /// collection order.
        /// </summary>
        private static CellPosition GetStartCell(MapGrid mapGrid, MapObstacles mapObstacles, MapMetadata mapMetadata)
        {
            if (mapMetadata.LevelEntries.Count > 0)
            {
                var levelEntry = mapMetadata.LevelEntries[0].Position;
                if (mapGrid.GetCell(levelEntry) != null)
                {
                    return levelEntry;
                }
            }

            foreach (var mapObstacle in mapObstacles.Obstacles)
            {
                if (mapObstacle.Elevator != null)
                {
                    // On one obstacle, elevator is checked before ladder and ladder before
                    // shuttle. The first matching obstacle wins.
                    return mapObstacle.Elevator.GetSpawnPosition();
                }

                if (mapObstacle.Ladder != null)
                {
                    return mapObstacle.Ladder.GetLadderStartPosition();
                }
                var shuttle = mapObstacle.GetComponent<Shuttle>();
                if (shuttle != null)
                {
                    return shuttle.GetSpawnPosition();
                }
            }
            Debug.LogError($"Failed to find start pos for reachables cells scan!");

            return CellPosition.Zero;
        }

        /// <summary>
        /// Lists one arrival cell for every elevator, ladder or shuttle obstacle, with the same
        /// precedence as GetStartCell. Each call allocates a new list.
        /// </summary>
        private static List<CellPosition> GetPlayerSpawnPositions(MapObstacles mapObstacles)
        {
            List<CellPosition> result = new List<CellPosition>();
            foreach (var mapObstacle in mapObstacles.Obstacles)
            {
                if (mapObstacle.Elevator != null)
                {
                    var startPos = mapObstacle.Elevator.GetSpawnPosition();
                    result.Add(startPos);
                    continue;
                }

                if (mapObstacle.Ladder != null)
                {
                    var startPos = mapObstacle.Ladder.GetLadderStartPosition();
                    result.Add(startPos);
                    continue;
                }

                var shuttle = mapObstacle.GetComponent<Shuttle>();
                if (shuttle != null)
                {
                    result.Add(shuttle.GetSpawnPosition());
                }
            }

            return result;
        }

        /// <summary>
        /// Breadth-first flood in eight directions from all start positions at once. A dequeued
        /// cell is used only if it is floor and has no object block, unless that object has
        /// ObstacleHealth. When ignoreSpecialFlag is false it must also have no special flag. Used
        /// cells get markValue if doMark is set, are added to outputValidCells when given, and
        /// spread to their neighbours. Rejected cells are not expanded, so they form borders.
        /// </summary>
        private static void IdentifyAvailableCells(List<CellPosition> startPositions, MapGrid mapGrid, MapObstacles obstacles,
            bool markValue, bool ignoreSpecialFlag, bool doMark = true, List<MapCell> outputValidCells = null)
        {
            var queue = new Queue<CellPosition>();
            // visited holds every queued cell, starts included, so AddToQueue queues each cell at
            // most once.
            var visited = new List<MapCell>(1000);
            var passMask = MapCell.AllObstacles;

            void AddToQueue(MapCell from, CellPosition posTo)
            {
                var cell = mapGrid.GetCell(posTo);
                // MapGrid.IsPassable judges the step between the two cells under the reduced mask.
                // A neighbour with an object block is still queued when that object has
                // ObstacleHealth, so destructible obstacles do not split the flooded area.
                if (cell != null && mapGrid.IsPassable(from, cell, (int)passMask) && !visited.Contains(cell))
                {
                    if (!cell.IsObjBlockPass || obstacles.Get<ObstacleHealth>(cell.X, cell.Y) != null)
                    {
                        queue.Enqueue(posTo);
                        visited.Add(cell);
                    }
                }
            }

            // Wall, Deep and Fence bits are dropped from the mask before any AddToQueue call. The
            // local function reads passMask as a captured variable, so it sees the reduced value.
            var ignoreFlags = ObstacleType.Wall | ObstacleType.Deep | ObstacleType.Fence;
            passMask &= ~ignoreFlags;

            foreach (var startPosition in startPositions)
            {
                queue.Enqueue(startPosition);
                visited.Add(mapGrid.GetCell(startPosition));
            }

            while (queue.Count > 0)
            {
                var cellPos = queue.Dequeue();
                var cell = mapGrid.GetCell(cellPos);
                // Start cells bypass AddToQueue's checks, so this and the next two tests also
                // filter them.
                if (!cell.IsFloor) continue;

                if (cell.IsObjBlockPass && obstacles.Get<ObstacleHealth>(cell.X, cell.Y) == null) continue;
                // This is the check that lets MarkRoomUnreachable and GetRoomWalkableCells stop at
                // door and other flagged cells.
                if (!ignoreSpecialFlag && cell.specialFlag != MapCellSpecialFlag.None) continue;
                if (doMark)
                {
                    cell.ReachableCellFlag = markValue;
                }

                outputValidCells?.Add(cell);

                AddToQueue(cell, new CellPosition(cellPos.X - 1, cellPos.Y + 1));
                AddToQueue(cell, new CellPosition(cellPos.X - 1, cellPos.Y));
                AddToQueue(cell, new CellPosition(cellPos.X - 1, cellPos.Y - 1));

                AddToQueue(cell, new CellPosition(cellPos.X, cellPos.Y + 1));
                AddToQueue(cell, new CellPosition(cellPos.X, cellPos.Y - 1));

                AddToQueue(cell, new CellPosition(cellPos.X + 1, cellPos.Y + 1));
                AddToQueue(cell, new CellPosition(cellPos.X + 1, cellPos.Y));
                AddToQueue(cell, new CellPosition(cellPos.X + 1, cellPos.Y - 1));
            }
        }
    }
}
