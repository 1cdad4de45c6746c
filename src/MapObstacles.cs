/*
 * Keeps the saved list of map obstacles and, beside it, lists of their door, elevator and
 * objective components plus a cell-to-obstacles dictionary, none of which are saved. OnAfterLoad
 * rebuilds the derived lists from Obstacles and subscribes to each obstacle's OnOccupyDirty. At
 * runtime, Add and Remove keep the lists, the subscriptions and the dictionary in step. Most cell
 * queries scan Obstacles in order and test IsOccupyCell; TryGetObstaclesAt reads the dictionary
 * instead. GetAll and the two-argument RaycastMapObstacles return one shared list, so the next
 * call to either overwrites the last result. ObstacleVisualStateInfo is a snapshot of an
 * obstacle's id, name, visual state and cells that round-trips through JSON as space-separated
 * strings.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class MapObstacles : IAfterLoad, IWrapTypeOnSave
    {
        /// <summary>
        /// Raised with cells whose occupancy must be refreshed: the removed obstacle's cells from
        /// Remove, and an obstacle's current cells when it fires OnOccupyDirty. The empty default
        /// handler means invoking it never hits a null delegate.
        /// </summary>
        public event System.Action<List<CellPosition>> RefreshOccupy = (a) => { };
        /// <summary>
        /// Pre-incremented in Add before assignment, so the first id handed out is 1. It is saved
        /// so ids keep rising after a load instead of restarting.
        /// </summary>
        [Save] public int UniqueIdCounter { get; set; }
        [Save] public List<MapObstacle> Obstacles = new List<MapObstacle>();

        /// <summary>
        /// Derived from Obstacles and not saved, so OnAfterLoad and Add/Remove are what keep these
        /// three lists filled.
        /// </summary>
        public readonly List<Door> Doors = new List<Door>();
        public readonly List<InteractElevator> Elevators = new List<InteractElevator>();
        public readonly List<ObjectiveObstacle> Objectives = new List<ObjectiveObstacle>();

        /// <summary>
        /// Clears the derived lists first so they hold exactly the loaded obstacles' components,
        /// then rebuilds the cell dictionary once every obstacle has been visited.
        /// </summary>
        public void OnAfterLoad()
        {
            Doors.Clear();
            Elevators.Clear();
            Objectives.Clear();
            for (var i = 0; i < Obstacles.Count; i++)
            {
                var obstacle = Obstacles[i];
                obstacle.OnOccupyDirty += MapObstacleOnOccupyDirty;
                if (obstacle.Door != null)
                {
                    Doors.Add(obstacle.Door);
                }

                if (obstacle.Elevator != null)
                {
                    Elevators.Add(obstacle.Elevator);
                }

                if (obstacle.ObjectiveObstacle != null)
                {
                    Objectives.Add(obstacle.ObjectiveObstacle);
                }
            }
            RebuildCellToObstacleCache();
        }
        
        /// <summary>
        /// Shared result buffer for GetAll and RaycastMapObstacles(x, y). Callers that need a
        /// result to survive another query must copy it.
        /// </summary>
        private readonly List<MapObstacle> _mapObstaclesCache = new List<MapObstacle>(5);
        /// <summary>
        /// Scratch list filled by CalculateAllCellsObjectOccupies in Add and
        /// RebuildCellToObstacleCache.
        /// </summary>
        private readonly List<CellPosition> _occupiedCellsTemp = new List<CellPosition>(10);
        /// <summary>
        /// Built on load and on Add. Remove takes the obstacle out of each list but leaves the key,
        /// even when the list ends up empty. MapObstacleOnOccupyDirty does not re-index an obstacle
        /// whose cells change.
        /// </summary>
        private readonly Dictionary<CellPosition, List<MapObstacle>> _cellToObstacles = new Dictionary<CellPosition, List<MapObstacle>>();

        /// <summary>
        /// An obstacle is kept when it occupies the cell and passes both filters: interactable
        /// requires Interactable, and destroyable requires IsAttackable. For example, (false, true)
        /// keeps only attackable ones; (true, true) keeps those that are both; (false, false) keeps
        /// every obstacle on the cell.
        /// </summary>
        public List<MapObstacle> GetAll(int x, int y, bool interactable = true, bool destroyable = false)
        {
            _mapObstaclesCache.Clear();
            var pos = new CellPosition(x, y);
            for (var i = 0; i < Obstacles.Count; i++)
            {
                if (interactable && !Obstacles[i].Interactable)
                {
                    continue;
                }
                if (destroyable && !Obstacles[i].IsAttackable)
                {
                    continue;
                }
                if (Obstacles[i].IsOccupyCell(pos))
                {
                    if (destroyable && Obstacles[i].IsAttackable)
                    {
                        _mapObstaclesCache.Add(Obstacles[i]);
                        continue;
                    }
                    if (interactable && Obstacles[i].Interactable || 
                        !interactable && !destroyable)
                    {
                        _mapObstaclesCache.Add(Obstacles[i]);
                        continue;
                    }
                }
            }

            return _mapObstaclesCache;
        }

        /// <summary>
        /// Applies the same filters as GetAll but returns the first match in Obstacles order, or
        /// null.
        /// </summary>
        public MapObstacle Get(int x, int y, bool interactable = true, bool destroyable = false)
        {
            var pos = new CellPosition(x, y);
            for (var i = 0; i < Obstacles.Count; i++)
            {
                if (interactable && !Obstacles[i].Interactable)
                {
                    continue;
                }
                if (destroyable && !Obstacles[i].IsAttackable)
                {
                    continue;
                }

                if (Obstacles[i].IsOccupyCell(pos))
                {
                    if (destroyable && Obstacles[i].IsAttackable)
                    {
                        return Obstacles[i];
                    }

                    if (interactable && Obstacles[i].Interactable ||
                        !interactable && !destroyable)
                    {
                        return Obstacles[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first obstacle with component T that either occupies the cell or carries a
        /// TriggerCell component. A T obstacle that also has TriggerCell therefore matches at any
        /// x, y.
        /// </summary>
        public MapObstacle Get<T>(int x, int y) where T : MapObstacleComponent
        {
            var pos = new CellPosition(x, y);
            for (var i = 0; i < Obstacles.Count; i++)
            {
                if (!Obstacles[i].HasComponent<T>())
                {
                    continue;
                }
                if (Obstacles[i].IsOccupyCell(pos) || Obstacles[i].HasComponent<TriggerCell>())
                {
                    return Obstacles[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first obstacle in list order that has component T, with no cell test, or
        /// null.
        /// </summary>
        public MapObstacle Get<T>() where T : MapObstacleComponent
        {
            for (var i = 0; i < Obstacles.Count; i++)
            {
                if (Obstacles[i].HasComponent<T>())
                {
                    return Obstacles[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search by the id that Add assigned; null if no obstacle has it.
        /// </summary>
        public MapObstacle Get(int uniqueId)
        {
            for (var i = 0; i < Obstacles.Count; i++)
            {
                if (Obstacles[i].UniqueId == uniqueId)
                {
                    return Obstacles[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Every obstacle on the cell with no filters, returned in the shared buffer.
        /// </summary>
        public List<MapObstacle> RaycastMapObstacles(int x, int y)
        {
            _mapObstaclesCache.Clear();
            RaycastMapObstacles(x, y, _mapObstaclesCache);
            return _mapObstaclesCache;
        }

        /// <summary>
        /// Clears the caller's list first, so it ends up holding only this cell's obstacles.
        /// </summary>
        public void RaycastMapObstacles(int x, int y, List<MapObstacle> result)
        {
            result.Clear();
            var pos = new CellPosition(x, y);
            for (var i = 0; i < Obstacles.Count; i++)
            {
                if (Obstacles[i].IsOccupyCell(pos))
                {
                    result.Add(Obstacles[i]);
                }
            }
        }

        /// <summary>
        /// Assigns the next id (counter 7 gives id 8 and leaves the counter at 8), subscribes to
        /// occupancy changes, registers the components and indexes the cells. It does not raise
        /// RefreshOccupy.
        /// </summary>
        public void Add(MapObstacle mapObstacle)
        {
            var door = mapObstacle.GetComponent<Door>();
            var elevator = mapObstacle.GetComponent<InteractElevator>();
            var objectiveObstacle = mapObstacle.GetComponent<ObjectiveObstacle>();

            Obstacles.Add(mapObstacle);
            mapObstacle.UniqueId = ++UniqueIdCounter;
            mapObstacle.OnOccupyDirty += MapObstacleOnOccupyDirty;
            
            if (door != null)
            {
                Doors.Add(door);
            }
            if (elevator != null)
            {
                Elevators.Add(elevator);
            }
            if(objectiveObstacle != null)
                Objectives.Add(objectiveObstacle);

            mapObstacle.CalculateAllCellsObjectOccupies(_occupiedCellsTemp, true);
            foreach (var cell in _occupiedCellsTemp)
            {
                if (!_cellToObstacles.TryGetValue(cell, out var list))
                {
                    list = new List<MapObstacle>();
                    _cellToObstacles[cell] = list;
                }
                list.Add(mapObstacle);
            }
        }

        /// <summary>
        /// Appends to result without clearing it. It returns true whenever the cell has a key, even
        /// if that key's list is now empty after a Remove.
        /// </summary>
        public bool TryGetObstaclesAt(CellPosition pos, List<MapObstacle> result)
        {
            if (_cellToObstacles.TryGetValue(pos, out var list))
            {
                result.AddRange(list);
                return true;
            }
            return false;
        }

        /// <summary>
        /// OccupiedCells is read before KillObstacle, and that same list is later passed to
        /// RefreshOccupy. Components get OnMapObstacleDestroyed after the obstacle has left
        /// Obstacles and before it is dropped from the derived lists and the cell index.
        /// </summary>
        public void Remove(MapObstacle mapObstacle)
        {
            var occupiedCells = mapObstacle.OccupiedCells;
            SingletonMonoBehaviour<MapObstacleFactory>.Instance.KillObstacle(mapObstacle);
            Obstacles.Remove(mapObstacle);

            foreach (var component in mapObstacle.Components)
            {
                component.OnMapObstacleDestroyed();
            }

            var door = mapObstacle.GetComponent<Door>();
            if (door != null)
            {
                Doors.Remove(door);
            }

            var elevator = mapObstacle.GetComponent<InteractElevator>();
            if (elevator != null)
            {
                Elevators.Remove(elevator);
            }
            
            var objective = mapObstacle.GetComponent<ObjectiveObstacle>();
            if (objective != null)
            {
                Objectives.Remove(objective);
            }
            
            foreach (var cell in mapObstacle.OccupiedCells)
            {
                if (_cellToObstacles.TryGetValue(cell, out var list))
                {
                    list.Remove(mapObstacle);
                }
            }
            RefreshOccupy(occupiedCells);
        }

        private void MapObstacleOnOccupyDirty(MapObstacle obj)
        {
            RefreshOccupy(obj.OccupiedCells);
        }

        /// <summary>
        /// Re-indexes every obstacle from scratch, using the same cell calculation as Add.
        /// </summary>
        private void RebuildCellToObstacleCache()
        {
            _cellToObstacles.Clear();
            foreach (var obstacle in Obstacles)
            {
                obstacle.CalculateAllCellsObjectOccupies(_occupiedCellsTemp, true);
                foreach (var cell in _occupiedCellsTemp)
                {
                    if (!_cellToObstacles.TryGetValue(cell, out var list))
                    {
                        list = new List<MapObstacle>();
                        _cellToObstacles[cell] = list;
                    }
                    list.Add(obstacle);
                }
            }
        }
    }

    /// <summary>
    /// Snapshot of one obstacle's identity, visual state and occupied cells, stored as plain
    /// values.
    /// </summary>
    public struct ObstacleVisualStateInfo
    {
        public int UniqueId;
        public string ObjName;
        public string VisualState;
        public List<CellPosition> OccupiedCells;
        
        /// <summary>
        /// Copies OccupiedCells into a new list, so later changes to the obstacle's own list don't
        /// alter the snapshot.
        /// </summary>
        public static ObstacleVisualStateInfo FromObstacle(MapObstacle obstacle)
        {
            return new ObstacleVisualStateInfo
            {
                UniqueId = obstacle.UniqueId,
                ObjName = obstacle.ObjName,
                VisualState = obstacle.CurrentVisualStateId,
                OccupiedCells = new List<CellPosition>(obstacle.OccupiedCells)
            };
        }
        
        /// <summary>
        /// Info becomes "UniqueId ObjName VisualState" (for example "12 crate open"), and each cell
        /// becomes "X Y". FromJSON splits on spaces, so ObjName and VisualState must not contain
        /// spaces if the round trip is to hold.
        /// </summary>
        public SimpleJSON.JSONNode SaveToJSON()
        {
            var node = new SimpleJSON.JSONObject();
            
            var info = $"{UniqueId} {ObjName} {VisualState}";
            node["Info"] = new SimpleJSON.JSONString(info);
            // Indexing a key that doesn't exist yet and taking AsArray gives an array attached to
            // node under "Occupied".
            var occupiedArray = node["Occupied"].AsArray;
            foreach (var cellPosition in OccupiedCells)
            {
                occupiedArray.Add(new SimpleJSON.JSONString($"{cellPosition.X} {cellPosition.Y}"));
            }
            return node;
        }

        /// <summary>
        /// Reverses SaveToJSON: it reads the first three space-separated tokens of Info in order,
        /// then one "X Y" pair per element of Occupied.
        /// </summary>
        public static ObstacleVisualStateInfo FromJSON(SimpleJSON.JSONNode node)
        {
            ObstacleVisualStateInfo result = new ObstacleVisualStateInfo();
            string info = node["Info"].Value;

            string[] vars = info.Split(' ');
            int index = 0;
            result.UniqueId = ParseHelper.ParseInt(vars[index++]);
            result.ObjName = vars[index++];
            result.VisualState = vars[index++];
            List<CellPosition> occupiedCells = new List<CellPosition>();
            foreach (var cellNode in node["Occupied"].AsArray.Children)
            {
                // Split() with no arguments splits on any whitespace character.
                string[] cellVars = cellNode.Value.Split();
                int cellIndex = 0;
                CellPosition cellPosition = new CellPosition
                {
                    X = ParseHelper.ParseInt(cellVars[cellIndex++]),
                    Y = ParseHelper.ParseInt(cellVars[cellIndex++])
                };
                occupiedCells.Add(cellPosition);
            }

            result.OccupiedCells = occupiedCells;
            return result;
        }
    }
}
