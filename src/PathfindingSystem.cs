/*
 * Turns a cursor position into a destination cell for the player and builds an A* path to it.
 * RaycastDestinationCell picks the target creature, obstacle and cell. FindPathToCell then takes
 * those results and fills the caller's path list, choosing either a direct path or the shortest of
 * several candidate paths around an obstacle. RunAStar is the shared step that builds the pass
 * mask and asks the Pathfinder for a path from the player's cell.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public static class PathfindingSystem
    {
        public static void RaycastDestinationCell(GameCamera gameCam, MapRenderer mapRenderer, MapGrid mapGrid, Creatures creatures, ItemsOnFloor itemsOnFloor, MapObstacles mapObstacles, MapEntities mapEntities, out Creature creatureUnderCursor, out MapObstacle mapObstacleUnderCursor, out CellPosition destinationCell, out bool needShowDoor)
        {
            MapSystem.RaycastUnderCursor(gameCam, creatures, itemsOnFloor, mapObstacles, mapEntities, out mapObstacleUnderCursor, out creatureUnderCursor);
            var cellUnderCursor = mapRenderer.GetCellUnderCursor();
            // A monster standing in the cell under the cursor counts as the hovered creature even
            // when the raycast missed it.
            if (creatureUnderCursor == null)
            {
                creatureUnderCursor = creatures.GetMonster(cellUnderCursor.X, cellUnderCursor.Y);
            }

            needShowDoor = false;
            destinationCell = ((mapObstacleUnderCursor == null) ? cellUnderCursor : mapObstacleUnderCursor.GetPosition(cellUnderCursor));
            // This block runs only when an obstacle is hovered: either no creature is hovered, or
            // the obstacle is a single cell with a monster on it.
            if ((mapObstacleUnderCursor != null && creatureUnderCursor == null) || IsMonsterBlockMapObject(creatures, mapObstacleUnderCursor))
            {
                // Elevators, dislocators and ladders move the destination to their anchor cell;
                // for a ladder that is its start position.
                if (mapObstacleUnderCursor.HasComponent<InteractElevator>())
                {
                    destinationCell = mapObstacleUnderCursor.pos;
                }
                else if (mapObstacleUnderCursor.HasComponent<Dislocator>())
                {
                    destinationCell = mapObstacleUnderCursor.pos;
                }
                else if (mapObstacleUnderCursor.HasComponent<InterfloorLadder>())
                {
                    var component = mapObstacleUnderCursor.GetComponent<InterfloorLadder>();
                    destinationCell = component.GetLadderStartPosition();
                }
                else if (mapObstacleUnderCursor.Door != null)
                {
                    var cell = mapGrid.GetCell(mapObstacleUnderCursor.pos);
                    // The door cell becomes the destination, and is flagged for display, only once
                    // it has been explored or seen. For horizontal doors, the cell below at Y+1
                    // also counts.
                    if (cell.IsExplored || cell.isSeen)
                    {
                        destinationCell = mapObstacleUnderCursor.pos;
                        needShowDoor = true;
                    }

                    if (mapObstacleUnderCursor.Door.DoorOrientation == Door.Orientation.Horizontal)
                    {
                        cell = mapGrid.GetCell(new CellPosition(mapObstacleUnderCursor.pos.X, mapObstacleUnderCursor.pos.Y + 1));
                        if (cell.IsExplored || cell.isSeen)
                        {
                            destinationCell = mapObstacleUnderCursor.pos;
                            needShowDoor = true;
                        }
                    }
                }
            }

            // A hovered creature overrides every earlier choice with its own position.
            if (creatureUnderCursor != null)
            {
                destinationCell = creatureUnderCursor.CreatureData.Position;
            }
        }

        public static bool FindPathToCell(MapGrid mapGrid, Creatures creatures, MapController mapController, HazardController hazardController, CellPosition cellPosition, MapObstacle mapObstacleUnderCursor, Creature creatureUnderCursor, Pathfinder pathfinder, List<MapCell> path, bool isDangerousPassable, bool needShowDoor)
        {
            path.Clear();
            var cell = mapGrid.GetCell(cellPosition);
            var player = creatures.Player;
            if (cell is null)
            {
                return false;
            }

            // Hazards and ally flags are refreshed once here, so the RunAStar calls below pass
            // refreshFlags as false.
            hazardController.UpdateAllHazards();
            CreatureSystem.RefreshPlayerAllyFlags(creatures, mapGrid);
            var num = creatures.Player.DefaultPassMask;
            // The dangerous-passable setting turns the hazardous-obstacle bits on or off in the
            // mask used for the passability checks below.
            if (isDangerousPassable)
            {
                num |= MapCell.HazardousObstacles;
            }
            else
            {
                num &= ~MapCell.HazardousObstacles;
            }
            
            if (cell.IsPassable(num))
            {
                var weaponRecord = player.CreatureData.Inventory.CurrentWeapon?.Record<WeaponRecord>();
                // The direct path is used here unless a seen, non-allied creature is targeted with
                // a non-melee weapon. In this branch a door destination is marked explored for the
                // length of the A* run, and its flag is restored afterwards.
                if (creatureUnderCursor == null || creatureUnderCursor.IsAlly(player) || !cell.isSeen || player.CreatureData.Inventory.CurrentWeapon is null || weaponRecord is null || weaponRecord.IsMelee)
                {
                    var isExplored = cell.IsExplored;
                    if (needShowDoor)
                    {
                        cell.IsExplored = true;
                    }

                    // isDangerousPassable is passed as forcePath, which adds the hazard bits
                    // inside RunAStar. When it is false, the mask is just the player's default
                    // mask.
                    var result = RunAStar(hazardController, mapController, pathfinder, mapGrid, creatures, cellPosition, path, false, isDangerousPassable, false);
                    cell.IsExplored = isExplored;
                    return result;
                }

                return RunAStar(hazardController, mapController, pathfinder, mapGrid, creatures, cellPosition, path, false, isDangerousPassable, false);
            }

            var weaponRecord2 = player.CreatureData.Inventory.CurrentWeapon?.Record<WeaponRecord>();
            // A seen creature targeted with a ranged weapon is still pathed to even though its
            // cell is impassable, leaving the outcome to the pathfinder.
            if (creatureUnderCursor != null && cell.isSeen && player.CreatureData.Inventory.CurrentWeapon != null && weaponRecord2 != null && !weaponRecord2.IsMelee)
            {
                return RunAStar(hazardController, mapController, pathfinder, mapGrid, creatures, cellPosition, path, false, isDangerousPassable, false);
            }

            if (mapObstacleUnderCursor == null)
            {
                return false;
            }

            List<List<MapCell>> list = new List<List<MapCell>>(mapObstacleUnderCursor.OccupiedCells.Count);
            // For a non-floor target, paths to each passable orthogonal neighbour become
            // candidates; the check |i|+|j| == 1 keeps the four side cells and skips the
            // diagonals.
            if (!cell.IsFloor)
            {
                for (var i = -1; i <= 1; i++)
                {
                    for (var j = -1; j <= 1; j++)
                    {
                        if (Mathf.Abs(i) + Mathf.Abs(j) != 1)
                        {
                            continue;
                        }

                        var cell2 = mapGrid.GetCell(cell.X + i, cell.Y + j);
                        if (cell2 != null && cell2.IsPassable(num))
                        {
                            var list2 = CollectionPool<List<MapCell>, MapCell>.Get();
                            if (RunAStar(hazardController, mapController, pathfinder, mapGrid, creatures, new CellPosition(cell2.X, cell2.Y), list2, false, isDangerousPassable, false))
                            {
                                list.Add(list2);
                            }
                        }
                    }
                }
            }

            foreach (var o in mapObstacleUnderCursor.OccupiedCells)
            {
                cell = mapGrid.GetCell(o);
                var list3 = CollectionPool<List<MapCell>, MapCell>.Get();
                var isObjBlockPass = cell.IsObjBlockPass;
                // Each occupied cell's blocking flag is lifted only for the length of one A* run
                // and is then restored.
                cell.IsObjBlockPass = false;
                if (RunAStar(hazardController, mapController, pathfinder, mapGrid, creatures, cellPosition, list3, false, isDangerousPassable, false))
                {
                    list.Add(list3);
                }

                cell.IsObjBlockPass = isObjBlockPass;
            }

            // The candidate with the fewest cells wins; for example, candidates of 7 and 5 cells
            // yield the 5-cell path.
            var enumerable = list.OrderBy((List<MapCell> t) => t.Count);
            var mapCellList = enumerable.FirstOrDefault();
            if (mapCellList != null)
            {
                // The chosen path is copied before the pooled lists are released below, because
                // the chosen list itself goes back to the pool.
                path.AddRange(mapCellList);
            }

            foreach (var cb in enumerable)
            {
                CollectionPool<List<MapCell>, MapCell>.Release(cb);
            }

            // Returns false when no candidate produced a path.
            return path != null && path.Count > 0;
        }

        private static bool IsMonsterBlockMapObject(Creatures creatures, MapObstacle mapObstacle)
        {
            // Only single-cell obstacles qualify, and only that one cell is checked for a monster.
            if (mapObstacle != null && mapObstacle.OccupiedCells.Count == 1)
            {
                var cellPosition = mapObstacle.OccupiedCells[0];
                return creatures.GetMonster(cellPosition.X, cellPosition.Y) != null;
            }

            return false;
        }

        private static bool RunAStar(HazardController hazardController, MapController mapController, Pathfinder pathfinder, MapGrid mapGrid, Creatures creatures, CellPosition destination, List<MapCell> path, bool isDoorPassable = false, bool forcePath = false, bool refreshFlags = true)
        {
            path.Clear();
            var defaultPassMask = creatures.Player.DefaultPassMask;
            // Door and hazard passability can only be added to the player's default mask here,
            // never removed.
            defaultPassMask |= (isDoorPassable ? ObstacleType.Door : ObstacleType.None);
            defaultPassMask |= (forcePath ? MapCell.HazardousObstacles : 0);
            if (refreshFlags)
            {
                hazardController.UpdateAllHazards();
                CreatureSystem.RefreshPlayerAllyFlags(creatures, mapGrid);
            }

            MapCell cell = mapGrid.GetCell(creatures.Player.CreatureData.Position);
            MapCell cell2 = mapGrid.GetCell(destination);
            // The path starts from the player's current cell; the pathfinder fills the path list
            // and its result is returned.
            return pathfinder.GetFullPath(cell, cell2, defaultPassMask, path);
        }
    }
}
