/*
 * Spawns map obstacles from a descriptor collection loaded in Awake, which also builds a lookup
 * from prefab object names to descriptor ids. Spawn instantiates the descriptor as a MapObstacle
 * and resolves it and each MapObstacleComponent through _state. It then initializes it, optionally
 * registers it with MapObstacles and refreshes its cells' occupation, and updates obstacle
 * rendering. Create is the JSON path and spawns without registering. Every lookup depends on Awake
 * having run first.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

namespace MELLAFEN
{
    public class MapObstacleFactory : SingletonMonoBehaviour<MapObstacleFactory>
    {
        /// <summary>
        /// Keyed by the prefab's GameObject name and filled in Awake.
        /// </summary>
        private Dictionary<string, string> _namesToIds = new Dictionary<string, string>();
        
        [InjectState]
        private readonly State _state;

        private DescriptorsCollection _obstaclesDescriptors;

        public string FirstObstacleId => _obstaclesDescriptors.FirstId;
        /// <summary>
        /// Reads ObjName, pos and _offset from the saved node.
        /// </summary>
        public MapObstacle Create(SimpleJSON.JSONNode node)
        {
            var objName = node["ObjName"].Value;
            var position = ParseHelper.ParseCellPosition(node["pos"].Value);
            var offset = ParseHelper.ParseCellPosition(node["_offset"].Value);
            return Spawn(objName, position, offset, register: false);
        }

        public MapObstacle Spawn(string objName, CellPosition pos, CellPosition offset, bool register = true, bool refreshOccupation = false)
        {
            if (!_obstaclesDescriptors.TryGetDescriptor(objName, out var obj))
            {
                Debug.LogError("Error: failed create map obstacle, name '" + objName + "' is invalid.");
                return null;
            }

            var obstacles = _state.Get<MapObstacles>();
            var mapGrid = _state.Get<MapGrid>();
            var mapRenderer = _state.Get<MapRenderer>();
            var visibilities = _state.Get<Visibilities>();
            var pathfinder = _state.Get<Pathfinder>();
            // The as-cast yields null for a descriptor that is not a MapObstacle.
            var mo = Instantiate(obj as MapObstacle);
            _state.Resolve(mo);
            foreach (var component in mo.GetComponents<MapObstacleComponent>())
            {
                _state.Resolve(component);
            }

            mo.Initialize(objName, pos, offset);
            // Unity gives instances a "(Clone)" name suffix; restoring the prefab name keeps the
            // object matching the keys of _namesToIds.
            mo.name = obj.name;
            if (register)
            {
                obstacles.Add(mo);
            }

            // Occupation is refreshed for every cell the obstacle covers, using the obstacles list
            // that Add has already updated when register is true.
            if (refreshOccupation)
            {
                var cellPositions = mo.OccupiedCells;
                foreach (var cellPosition in cellPositions)
                {
                    MapSystem.RefreshMapObstacleCellOccupation(mapGrid, obstacles, pathfinder, cellPosition);
                }
            }

            // Rendering is updated on every spawn, whether or not the obstacle was registered.
            VisibilitySystem.UpdateMapObstaclesRender(mapRenderer, mapGrid, obstacles, visibilities);
            return mo;
        }

        public void KillObstacle(MapObstacle obj)
        {
            if(obj == null) return;
            // Destroy takes effect at the end of the frame, so deactivating first hides the
            // obstacle at once.
            obj.gameObject.SetActive(false);
            GameObject.Destroy(obj.gameObject);
        }

        public MapObstacle GetObstaclePrefab(string objId)
        {
            if (!_obstaclesDescriptors.TryGetDescriptor(objId, out var obj))
            {
                return null;
            }

            return obj as MapObstacle;
        }

        public string GetObstacleId(string obstacleName)
        {
            // Null, empty or unknown names log an error and return string.Empty, while the
            // MapObstacle overload below returns null without logging.
            if (string.IsNullOrEmpty(obstacleName) || !_namesToIds.TryGetValue(obstacleName, out var obstacleId))
            {
                Debug.LogError($"Failed to get obstacle id by obstacle name {FormatHelper.ToLog(obstacleName)}.");
                return string.Empty;
            }

            return obstacleId;
        }

        public string GetObstacleId(MapObstacle mapObstacle)
        {
            if(!_obstaclesDescriptors.TryGetId(mapObstacle, out var id))
            {
                return null;
            }

            return id;
        }

        public List<MapObstacle> GetAllMapObjects(out Dictionary<MapObstacle, string> folders)
        {
            var mapObstacleList = new List<MapObstacle>();
            // folders is always null, and any descriptor that is not a MapObstacle is added to the
            // list as null.
            folders = null;
            foreach (var val in _obstaclesDescriptors.Descriptors)
            {
                var mapObstacle = val as MapObstacle;
                mapObstacleList.Add(mapObstacle);
            }

            return mapObstacleList;
        }

        protected override void Awake()
        {
            base.Awake();
            _obstaclesDescriptors = CustomResources.Load<DescriptorsCollection>("DescriptorsCollections/mapobjects_descriptors");
            _namesToIds.Clear();
            foreach (var id in _obstaclesDescriptors.Ids)
            {
                if (_obstaclesDescriptors.TryGetDescriptor(id, out var descriptor))
                {
                    var mapObstacle = descriptor as MapObstacle;
                    // Dictionary.Add throws if two descriptors share a GameObject name.
                    _namesToIds.Add(mapObstacle.name, id);
                }
            }

            LoadFromJSON.AddCustomActivator(typeof(MapObstacle), (t, node) => this.Create(node));
        }
    }
}
