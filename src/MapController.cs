/*
 * Drives exploration, line of sight and terrain destruction on the map grid. Initialize hooks
 * obstacle occupancy refreshes and may reveal the whole level at once through ExploreLevelFull.
 * UpdateLos snapshots the fog, darkens the grid and runs LosCalculator, which calls ProcessCell
 * back for each cell it reaches; it then writes a square of lit state into the fog and fades to
 * it. DoDamageToCell routes damage either to a door obstacle or to tile health, and DestroyCell
 * mutates tiles along tileset chains before refreshing the renderer, doors and pathfinder.
 * CreateShadowCasters must run before any shadow caster removal.
 */
using DG.Tweening;
using UnityEngine;
using JetBrains.Annotations;
using Cinemachine;
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class MapController : IFloorItemsGetter, ILosCalcListener
    {
        /// <summary>
        /// Extra cells added to the LOS radius when UpdateLos sweeps the fog, so the swept square
        /// reaches two cells past the calculated radius.
        /// </summary>
        const int LOS_MARGIN = 2;

        [Inject(false)] private readonly Missions _missions;
        [Inject(false)] private readonly MagnumProgression _magnumSpaceship;
        [Inject(false)] private readonly RaidMetadata _raidMetadata;
        [Inject(false)] private readonly MapGrid _mapGrid;
        [Inject(false)] private readonly FogOfWar _fogOfWar;
        [Inject(false)] private readonly MapRenderer _mapRenderer;
        [Inject(false)] private readonly MapObstacles _mapObstacles;
        [Inject(false)] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject(false)] private readonly Creatures _creatures;
        [Inject(false)] private readonly FireController _fireController;
        [Inject(false)] private readonly GibsController _gibsController;
        [Inject(false)] private readonly LocationMetadata _locationMetadata;
        [Inject(false)] private readonly Visibilities _visibilities;
        [Inject(false)] private readonly Pathfinder _pathfinder;

        /// <summary>
        /// Stays null until CreateShadowCasters runs. RemoveShadowCasterAtPosition, which
        /// DestroyCell also reaches, dereferences it.
        /// </summary>
        private ShadowCastersGenerator _shadowCastersGenerator;

        /// <summary>
        /// The full reveal happens in three cases: a scanned floor, a procedural Defense or
        /// Security mission, or editor test generation. Because the branches form an else-if chain,
        /// a scanned floor is checked first.
        /// </summary>
        public void Initialize()
        {
            _mapObstacles.RefreshOccupy += OnRefreshOccupy;

            if (_magnumSpaceship.GetDepartment<HyperwaveScannerDepartment>().HasFloorAsScanned(_locationMetadata.LocationCustomId))
            {
                ExploreLevelFull();
            }
            else if (_raidMetadata.RaidType == RaidType.ProcMission)
            {
                var mission = _missions.Get(_raidMetadata);
                // A missing mission, or any other procedural type, leaves the level fogged.
                if (mission != null && (mission.ProcMissionType == ProceduralMissionType.Defense || mission.ProcMissionType == ProceduralMissionType.Security))
                {
                    ExploreLevelFull();
                }
            }
            else if (_raidMetadata.RaidType == RaidType.EditorTestGeneration)
            {
                ExploreLevelFull();
            }
        }

        /// <summary>
        /// GetOrCreate ensures a storage exists for the player's cell, even when nothing lies
        /// there.
        /// </summary>
        public ItemStorage GetActualFloorItems()
        {
            return _itemsOnFloor.GetOrCreate(_creatures.Player.CreatureData.Position).Storage;
        }

        /// <summary>
        /// Explores every cell and mirrors that state into the fog. It applies the fog once, after
        /// the loop, and then refreshes the visibility caches, obstacles, floor items and the whole
        /// map render. With makeVisible, cells are also marked seen, so the fog lights them instead
        /// of only showing them as explored.
        /// </summary>
        public void ExploreLevelFull(bool makeVisible = false)
        {
            _mapGrid.ExploreAll();
            for(var x = 0; x < _mapGrid.MaxWidth; x++)
            {
                for(var y = 0; y < _mapGrid.MaxHeight; y++)
                {
                    var cell = _mapGrid.GetCell(x, y, false);
                    if(makeVisible)
                    {
                        cell.isSeen = true;
                    }

                    // Only cells that report explored after ExploreAll are pushed to the fog.
                    if(cell.IsExplored)
                    {
                        _fogOfWar.ExploreTile(x, y);
                        _fogOfWar.EnlightTile(x, y, cell.isSeen, true);
                    }
                }
            }
            _fogOfWar.ApplyChanges();

            VisibilitySystem.UpdateLastVisibleTiles(_visibilities, _mapGrid, true);
            VisibilitySystem.UpdateLastVisibleLiquids(_visibilities, _mapGrid, true);
            VisibilitySystem.UpdateMapObstaclesRender(_mapRenderer, _mapGrid, _mapObstacles, _visibilities, true);
            VisibilitySystem.ExploreAll(_mapObstacles, _itemsOnFloor);
            VisibilitySystem.UpdateAllMap(_mapRenderer, _mapGrid);
        }
      
        /// <summary>
        /// The order matters. SavePrev captures the old fog before anything changes, so
        /// FadeFromPrevToNext has a start state. MakeMapDark runs before the calculation, which
        /// marks the cells it reaches as seen through ProcessCell.
        /// </summary>
        public void UpdateLos(CellPosition playerPos, Vector2 lookDirection, float lookAngle, int losRadius, bool ignoreDirection)
        {
            int margin = (losRadius + LOS_MARGIN);
            _fogOfWar.SavePrev();
            _mapGrid.MakeMapDark();

            // With a radius of zero or less, no cell is recalculated, but the square of margin 2
            // is still pushed to the fog.
            if(losRadius > 0)
            {
                // This instance is passed as the listener, so ProcessCell receives each reached
                // cell. The radius is widened by one.
                LosCalculator.Calculate(_mapGrid, playerPos, lookDirection, lookAngle, ignoreDirection, losRadius + 1, this);
            }

            // For example, a player at (10, 4) with radius 5 gets margin 7, so x runs from 3 to 17
            // and y from -3 to 11. The bounds check below drops the negative rows.
            int startX = playerPos.X - margin;
            int startY = playerPos.Y - margin;
            int maxWidth = _mapGrid.MaxWidth;
            int maxHeight = _mapGrid.MaxHeight;

            for(int x = startX; x <= playerPos.X + margin; x++)
            {
                for(int y = startY; y <= playerPos.Y + margin; y++)
                {
                    if(x >= 0 && x < maxWidth && y >= 0 && y < maxHeight)
                    {
                        MapCell cell = _mapGrid.GetCell(x, y);
                        _fogOfWar.EnlightTile(x, y, cell.isSeen, cell.IsExplored);
                    }
                }
            }
            // Changes are applied and faded only when EnlightTile produced any, so an unchanged
            // view triggers no fade.
            if(_fogOfWar.UnapplyedChangesExist)
            {
                _fogOfWar.ApplyChanges();
                _fogOfWar.FadeFromPrevToNext();
            }
        }

        /// <summary>
        /// Listener callback from LosCalculator. It explores the reached cell and reveals the walls
        /// and doors linked to it. The main linked wall is marked seen every time, while the left
        /// and right walls are marked seen only when they are first explored.
        /// </summary>
        public void ProcessCell(MapCell cell) 
        {
            // Runs before IsExplored is set at the end of the method, so the fog tile is explored
            // only on the first visit.
            if (!cell.IsExplored)
            {
                _fogOfWar.ExploreTile(cell.X, cell.Y);
            }

            if (cell.LinkedWall != null)
            {
                cell.LinkedWall.isSeen = true;
                if (!cell.LinkedWall.IsExplored)
                {
                    cell.LinkedWall.IsExplored = true;
                    _fogOfWar.ExploreTile(cell.LinkedWall.X, cell.LinkedWall.Y);
                }
            }
        
            if(cell.LinkedWallLeft != null && !cell.LinkedWallLeft.IsExplored)
            {
                cell.LinkedWallLeft.IsExplored = true;
                cell.LinkedWallLeft.isSeen = true;
                _fogOfWar.ExploreTile(cell.LinkedWallLeft.X, cell.LinkedWallLeft.Y);
            }

            if(cell.LinkedWallRight != null && !cell.LinkedWallRight.IsExplored)
            {
                cell.LinkedWallRight.IsExplored = true;
                cell.LinkedWallRight.isSeen = true;
                _fogOfWar.ExploreTile(cell.LinkedWallRight.X, cell.LinkedWallRight.Y);
            }
            // Linked door cells are explored and marked seen on every call, even if they were
            // already explored.
            ProcessLinkedDoors(cell);

            // Set last so the check at the top of the method sees the state from before this
            // visit.
            cell.IsExplored = true;
            cell.isSeen = true;
        }

        private void ProcessLinkedDoors(MapCell cell)
        {
            if(cell.LinkedDoorDownCell != null)
            {
                cell.LinkedDoorDownCell.IsExplored = true;
                cell.LinkedDoorDownCell.isSeen = true;
                _fogOfWar.ExploreTile(cell.LinkedDoorDownCell.X, cell.LinkedDoorDownCell.Y);
            }

            if(cell.LinkedDoorLeftCell != null)
            {
                cell.LinkedDoorLeftCell.IsExplored = true;
                cell.LinkedDoorLeftCell.isSeen = true;
                _fogOfWar.ExploreTile(cell.LinkedDoorLeftCell.X, cell.LinkedDoorLeftCell.Y);
            }

            if(cell.LinkedDoorRightCell != null)
            {
                cell.LinkedDoorRightCell.IsExplored = true;
                cell.LinkedDoorRightCell.isSeen = true;
                _fogOfWar.ExploreTile(cell.LinkedDoorRightCell.X, cell.LinkedDoorRightCell.Y);
            }

            if(cell.LinkedDoorUpCell != null)
            {
                cell.LinkedDoorUpCell.IsExplored = true;
                cell.LinkedDoorUpCell.isSeen = true;
                _fogOfWar.ExploreTile(cell.LinkedDoorUpCell.X, cell.LinkedDoorUpCell.Y);
            }
        }

        /// <summary>
        /// Replaces any previous generator on each call. Casters are generated only when the
        /// Shadows setting is on, but the generator always exists afterwards, so later removal
        /// calls have a target.
        /// </summary>
        public void CreateShadowCasters()
        {
            _shadowCastersGenerator = new ShadowCastersGenerator();
            if (SingletonMonoBehaviour<GameSettings>.Instance.Shadows)
            {
                _shadowCastersGenerator.GenerateShadowCasters(_mapGrid, _mapRenderer, _mapRenderer.transform);
            }
        }

        public void RemoveShadowCasterAtPosition(int x, int y)
        {
            _shadowCastersGenerator.RemoveShadowCasterAtPosition(x, y);
        }

        /// <summary>
        /// Subscribed in Initialize. Each occupied cell listed by MapObstacles refreshes its
        /// occupation in the grid and the pathfinder.
        /// </summary>
        private void OnRefreshOccupy(List<CellPosition> occupiedCells)
        {
            foreach(var cell in occupiedCells)
            {
                MapSystem.RefreshMapObstacleCellOccupation(_mapGrid, _mapObstacles, _pathfinder, cell);
            }
        }

        /// <summary>
        /// Order of cases: a missing cell or an opened door ignores the damage. Any special flag
        /// other than None or DoorRemains counts as a door and passes the damage to the Door
        /// obstacle. Otherwise the tile's transformation record decides, and a tileset with no
        /// record cannot be damaged.
        /// </summary>
        public void DoDamageToCell(int x, int y, int damage, bool isCleaned = false)
        {
            var cell = _mapGrid.GetCell(x, y);
            if (cell == null)
            {
                return;
            }

            if(cell.specialFlag == MapCellSpecialFlag.OpenedDoor)
            {
                return;
            }

            if(cell.specialFlag != MapCellSpecialFlag.None && cell.specialFlag != MapCellSpecialFlag.DoorRemains)
            {
                var doorComponent = _mapObstacles.Get<Door>(x, y);
                doorComponent.Door.ReceiveDamage((short)damage);

                return;
            }

            var tileset = Data.Tilesets.GetByShortId(cell.GetTilesetId());
            var tileInfo = Data.TileTransformation.GetRecord(tileset.name);
            if(tileInfo == null)
            {
                return;
            }

            // Damage must exceed the armor strictly. With Armor 3, damage 3 does nothing; damage 5
            // against health 4 leaves -1 and destroys the cell.
            if(damage > tileInfo.Armor)
            {
                cell.health -= (short)damage;
                if(cell.health <= 0)
                {
                    DestroyCell(x, y, isCleaned: isCleaned);
                }
            }
        }

        /// <summary>
        /// Clears the cell's contents, mutates it to the tileset its record names, then repairs
        /// everything around it. The repairs cover the shadow caster, corridor data, facade walls
        /// above and below, linked walls, a 5x5 render refresh, adjacent doors and pathfinding. It
        /// can recurse through the facade checks.
        /// </summary>
        private void DestroyCell(int x, int y, bool toFloor = false, bool isCleaned = false)
        {
            var cell = _mapGrid.GetCell(x, y);
            var tileset = Data.Tilesets.GetByShortId(cell.GetTilesetId());
            var tileInfo = Data.TileTransformation.GetRecord(tileset.name);

            // Callers such as the facade cascade may pass a cell with health left, so it is forced
            // to zero here.
            if (cell.health > 0)
            {
                cell.health = 0;
            }

            _mapRenderer.RemoveLiquid(cell);

            if(!isCleaned)
            {
                _gibsController.ClearInCell(new CellPosition(x, y));
            }

            // An obstacle attached to a wall surface is removed along with its wall.
            if(cell.IsWallSurfaceType)
            {
                var implictedToWall = _mapObstacles.Get<ImplictedToWall>(x, y);
                if (implictedToWall != null)
                {
                    _mapObstacles.Remove(implictedToWall);
                }
            }

            // The type before mutation is kept so the shadow caster check can tell whether the
            // type changed.
            var cellType = cell.Type;

            // With no record or no mutation target, the cell keeps its tiles but still goes
            // through all the neighbour updates below.
            if (tileInfo != null && !string.IsNullOrEmpty(tileInfo.TilesetToMutateName))
            {
                var tilesetToMutate = Data.Tilesets.GetByName(tileInfo.TilesetToMutateName);
                var tileInfoAfterMutate = Data.TileTransformation.GetRecord(tileInfo.TilesetToMutateName);

                switch (cellType)
                {
                    case MapCellType.Floor:
                    case MapCellType.LowGround:
                        // A floor held between walls, either above and below or left and right, is
                        // never turned into deep terrain. Its health is set to 1 and the method
                        // returns early, skipping every later refresh.
                        if(tilesetToMutate is SurfaceTileset && ((SurfaceTileset)tilesetToMutate).SurfaceType == MapCellType.Deep && IsImportantFloorTile(new CellPosition(x, y)))
                        {
                            cell.health = 1;//impossible to destroy
                            return;
                        }
                        // When the target tileset has no record, health becomes short.MinValue.
                        cell.health = tileInfoAfterMutate != null ? tileInfoAfterMutate.Health : short.MinValue;

                        var brush1 = new SurfaceBrush();
                        brush1.Set(tilesetToMutate.GetDefaultTileForBrush(), tilesetToMutate);
                        brush1.Draw(_mapGrid, new CellPosition(x, y), tilesetToMutate);

                        if(cell.Type == MapCellType.Deep)
                        {
                            MapObstacleSystem.ClearCellWhenMutateToDeep(_itemsOnFloor, _creatures, _mapObstacles, _fireController, cell);
                        }

                        // Refreshes the 3x3 block around the cell right after the brush draws; the
                        // 5x5 refresh at the end runs as well.
                        _mapRenderer.RefreshMapTilesIndexesInRect(x - 1, y - 1, x + 1, y + 1);
                        _mapRenderer.RefreshMapTilesInRect(x - 1, y - 1, x + 1, y + 1);
                    break;
                    case MapCellType.Wall:
                    case MapCellType.FacadeWall:
                        // toFloor comes from the facade cascades. The chain is followed until it
                        // reaches a surface tileset, lacks a record or names an unknown tileset.
                        // For example, wall A to wall B to floor C ends with tilesetToMutate set
                        // to C and its record.
                        if(toFloor && !(tilesetToMutate is SurfaceTileset))
                        {
                            //seal may destroy wall as transform to floor, but if tileset left wall - we need continue cell destroy
                            while(!(tilesetToMutate is SurfaceTileset) && tileInfoAfterMutate != null && !string.IsNullOrEmpty(tileInfoAfterMutate.TilesetToMutateName))
                            {
                                var nextTilesetToMutate = Data.Tilesets.GetByName(tileInfoAfterMutate.TilesetToMutateName);
                                if(nextTilesetToMutate == null)
                                {
                                    break;
                                }

                                tilesetToMutate = nextTilesetToMutate;
                                tileInfoAfterMutate = Data.TileTransformation.GetRecord(tileInfoAfterMutate.TilesetToMutateName);
                            }
                        }
                        cell.health = tileInfoAfterMutate != null ? tileInfoAfterMutate.Health : short.MinValue;

                        // The brush is chosen by tileset kind. Any other kind only logs an error,
                        // and the cell keeps its old tiles.
                        if(tilesetToMutate is CornerWallTileset)
                        {
                            TransformToWall(tilesetToMutate, new CellPosition(x, y));
                        }
                        else if(tilesetToMutate is SurfaceTileset)
                        {
                            TransformToFloor(tilesetToMutate, new CellPosition(x, y));
                        }
                        else if(tilesetToMutate is FacadeWallTileset)
                        {
                            TransformToFacade(tilesetToMutate, new CellPosition(x, y));
                        }
                        else
                        {
                            Debug.LogError($"Failed init brush for tileset {tilesetToMutate.name} {tilesetToMutate.GetType()}");
                        }
                    break;
                }
            }

            // The cell above is read after this cell has mutated but before any cascade changes
            // it.
            var cellPositionAbove = new CellPosition(cell.X, cell.Y - 1);
            var cellAbove = _mapGrid.GetCell(cell.X, cell.Y - 1);
            var cellTypeAbove = cellAbove != null ? cellAbove.Type : MapCellType.None;

            // The caster is removed only when the cell type actually changed and the cell is now
            // shadow-free.
            if(cell.Type != cellType && cell.IsShadowFree)
            {
                RemoveShadowCasterAtPosition(cell.X, cell.Y);
            }
            cell.CalculateCorridorOnPassableChange(_mapGrid);
            // Can recurse into DestroyCell for the wall below this cell.
            TryRestoreFacadeWall(cell);

            // A facade wall above loses its support once this cell is floor, deep or low ground.
            // It is destroyed toward floor, and that call checks its own upper neighbour in turn.
            if(cellAbove != null && cellTypeAbove == MapCellType.FacadeWall)
            {
                if(cell.Type == MapCellType.Floor || cell.Type == MapCellType.Deep || cell.Type == MapCellType.LowGround)
                {
                    DestroyCell(cellPositionAbove.X, cellPositionAbove.Y, toFloor: true, isCleaned: isCleaned);
                }
            }

            // All nine cells in the 3x3 block recompute their linked walls, which ProcessCell
            // later relies on.
            for(var dx = -1; dx <= 1; dx++)
            {
                for(var dy = -1; dy <= 1; dy++)
                {
                    var neighbourCell = _mapGrid.GetCell(x + dx, y + dy);
                    if(neighbourCell != null)
                    {
                        MapSystem.CheckLinkedWalls(_mapGrid, neighbourCell);
                    }
                }
            }

            //SLOW, but this happens rarely and only once per action
            _mapRenderer.RefreshMapTilesIndexesInRect(x - 2, y - 2, x + 2, y + 2);
            // Runs after every recursive mutation, so the 5x5 refresh covers cascaded changes next
            // to this cell.
            _mapRenderer.RefreshMapTilesInRect(x - 2, y - 2, x + 2, y + 2);
        
            TryRemoveAdjacentDoor(cell);
            // Marks the position dirty so pathfinding picks up the new passability.
            _pathfinder.SetDirtyAt(cell.Position);
        }

        private void TransformToFloor(BaseTileset tilesetToMutate, CellPosition cellPos)
        {
            var brush = new SurfaceBrush();
            brush.Set(tilesetToMutate.GetDefaultTileForBrush(), tilesetToMutate);
            brush.Draw(_mapGrid, cellPos, tilesetToMutate);

            var newCell = _mapGrid.GetCell(cellPos);
            if(newCell.Type == MapCellType.Deep)
            {
                MapObstacleSystem.ClearCellWhenMutateToDeep(_itemsOnFloor, _creatures, _mapObstacles, _fireController, newCell);
            }
        }

        private void TransformToWall(BaseTileset tilesetToMutate, CellPosition cellPos)
        {
            var brush = new CornerWallBrush();
            brush.Set(tilesetToMutate.GetDefaultTileForBrush(), tilesetToMutate);
            brush.Draw(_mapGrid, cellPos, tilesetToMutate);
        }

        private void TransformToFacade(BaseTileset tilesetToMutate, CellPosition cellPos)
        {
            var brush = new FacadeWallBrush();
            brush.Set(tilesetToMutate.GetDefaultTileForBrush(), tilesetToMutate);
            brush.Draw(_mapGrid, cellPos, tilesetToMutate);
        }

        /// <summary>
        /// First we check that damaged cell is Floor.
        /// If that's true - we check that 1 and 2 cells below is wall.
        /// If that's true - we restore facade wall.
        /// If cell below is wall and cell bellow wall is not - we remove supporting wall.
        /// </summary>
        private void TryRestoreFacadeWall(MapCell damagedCell)
        {
            // Y grows downward here: the cell below sits at Y + 1.
            if(damagedCell == null || damagedCell.Type != MapCellType.Floor)
            {
                return;
            }

            var currentX = damagedCell.X;
            var currentY = damagedCell.Y;

            var cellBelow = _mapGrid.GetCell(currentX, currentY + 1); //mutated wall type after change tilemap
            var cellTwoBelow = _mapGrid.GetCell(currentX, currentY + 2);

            // At the map edge there are not two cells below, so nothing happens.
            if(cellBelow == null || cellTwoBelow == null)
            {
                return;
            }

            if(cellBelow.Type == MapCellType.Wall && cellTwoBelow.Type == MapCellType.Wall)
            {
                var tilesetBellow = Data.Tilesets.GetByShortId(cellBelow.GetTilesetId());
                
                var brush = new CornerWallBrush();
                // The brush reuses the existing tile index and tileset of the wall below and only
                // rechecks the facade walls around it.
                brush.Set(cellBelow.GetTileIndex(), tilesetBellow);
                brush.CheckNeighbourFacadeWalls(_mapGrid, cellBelow.Position);
                return;
            }

            if(cellBelow.Type == MapCellType.Wall && cellTwoBelow.Type != MapCellType.Wall)
            {
                // A lone wall row below loses its support and is destroyed toward floor. isCleaned
                // is left at its default there, so gibs in that cell are cleared.
                DestroyCell(cellBelow.X, cellBelow.Y, toFloor: true);
            }
        }

        /// <summary>
        /// Only a cell that ended up as floor can collapse doors. Vertical doors are checked at Y +
        /// 1, Y - 1 and Y - 2, and horizontal doors beside the cell and beside the cell above.
        /// </summary>
        private void TryRemoveAdjacentDoor(MapCell cell)
        {
            if(cell.Type != MapCellType.Floor)
            {
                return;
            }

            var vUp = _mapGrid.GetCell(new CellPosition(cell.Position.X, cell.Position.Y + 1));
            var vDown = _mapGrid.GetCell(new CellPosition(cell.Position.X, cell.Position.Y - 1));
            var vDownDouble = _mapGrid.GetCell(new CellPosition(cell.Position.X, cell.Position.Y - 2));

            TryRemoveDoor(vUp, Door.Orientation.Vertical);
            TryRemoveDoor(vDown, Door.Orientation.Vertical);
            TryRemoveDoor(vDownDouble, Door.Orientation.Vertical);

            var hRight = _mapGrid.GetCell(new CellPosition(cell.Position.X + 1, cell.Position.Y));
            var hLeft = _mapGrid.GetCell(new CellPosition(cell.Position.X - 1, cell.Position.Y));
            var hRightBelow = _mapGrid.GetCell(new CellPosition(cell.Position.X + 1, cell.Position.Y - 1));
            var hLeftBelow = _mapGrid.GetCell(new CellPosition(cell.Position.X - 1, cell.Position.Y - 1));

            TryRemoveDoor(hRight, Door.Orientation.Horizontal);
            TryRemoveDoor(hLeft, Door.Orientation.Horizontal);
            TryRemoveDoor(hRightBelow, Door.Orientation.Horizontal);
            TryRemoveDoor(hLeftBelow, Door.Orientation.Horizontal);
        }

        /// <summary>
        /// A cell counts as a door cell when IsDoor is set or its flag is OpenedDoor or
        /// DoorRemains. Doors with the other orientation, or already collapsed, are skipped, so
        /// Collapse runs at most once per door.
        /// </summary>
        private void TryRemoveDoor(MapCell currentCell, Door.Orientation orientation)
        {
            if(currentCell == null || (!currentCell.IsDoor && currentCell.specialFlag != MapCellSpecialFlag.OpenedDoor && currentCell.specialFlag != MapCellSpecialFlag.DoorRemains))
            {
                return;
            }

            var door = _mapObstacles.Get<Door>(currentCell.X, currentCell.Y).Door;

            if(door == null || door.DoorOrientation != orientation || door.DamageState == Door.DamagedState.Collapsed)
            {
                return;
            }

            door.Collapse();
        }

        /// <summary>
        /// The &amp;&amp; pairs bind before ||, so the result is true for walls above and below, or
        /// walls left and right, which is a one-cell passage between walls.
        /// </summary>
        private bool IsImportantFloorTile(CellPosition pos)
        {
            return _mapGrid.GetCell(pos.X, pos.Y - 1).IsWallSurfaceType && _mapGrid.GetCell(pos.X, pos.Y + 1).IsWallSurfaceType ||
                _mapGrid.GetCell(pos.X - 1, pos.Y).IsWallSurfaceType && _mapGrid.GetCell(pos.X + 1, pos.Y).IsWallSurfaceType;
        }
    }
}
