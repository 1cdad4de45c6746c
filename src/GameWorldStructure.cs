/*
 * Holds the world's locations, a map of gateway-to-gateway connections for each transition type,
 * and the ID of the start location. An instance is built empty with five empty maps or read from
 * JSON. It is edited through AddLocation, RemoveLocation, the StartLocation setter and the maps.
 * SaveToJson or SaveWorldStructure writes it back to the path it was loaded from. Lookups by
 * unique or custom ID scan the location list in order and return the first match or null.
 */
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;

namespace MELLAFEN
{
    public class GameWorldStructure
    {
        /// <summary>
        /// One map per TransitionType; both constructors fill all five keys. GetConnectionsMap
        /// throws for a type that has no entry.
        /// </summary>
        [Save]
        private Dictionary<TransitionType, WorldConnectionsMap> _connectionsMap = new Dictionary<TransitionType, WorldConnectionsMap>();

        [Save]
        private List<GameLocation> _locations = new List<GameLocation>();

        /// <summary>
        /// Unique ID of the start location. It stays "none" until AddLocation adds the first
        /// location or the JSON constructor supplies one.
        /// </summary>
        [Save]
        private string _startLocationId = "none";

        /// <summary>
        /// Assigned only by the JSON constructor, so SaveWorldStructure needs an instance that was
        /// loaded from a path.
        /// </summary>
        private string _path;

        public string Path => _path;

        public IEnumerable<GameLocation> Locations => _locations;

        public IEnumerable<WorldConnectionsMap> WorldConnectionsMaps => _connectionsMap.Values;

        public int LocationsCount => _locations.Count;

        public GameLocation StartLocation
        {
            get { return GetLocation(_startLocationId); }
            // Setting the start location deletes every connection that enters it in all five maps,
            // so it keeps only outgoing links. The getter returns null if the stored ID matches no
            // location.
            set
            {
                _startLocationId = value.UniqueInternalID;

                foreach (KeyValuePair<TransitionType, WorldConnectionsMap> connectionsMap in _connectionsMap)
                {
                    connectionsMap.Value.RemoveEntryConnections(_startLocationId);
                }
            }
        }

        public GameWorldStructure()
        {
            _connectionsMap.Add(TransitionType.Lifts, new WorldConnectionsMap());
            _connectionsMap.Add(TransitionType.Ladders, new WorldConnectionsMap());
            _connectionsMap.Add(TransitionType.Horizontal, new WorldConnectionsMap());
            _connectionsMap.Add(TransitionType.Spaceships, new WorldConnectionsMap());
            _connectionsMap.Add(TransitionType.BramfaturaPortals, new WorldConnectionsMap());
        }

        public GameWorldStructure(string path, JSONNode jsonNode)
        {
            _path = path;

            // The key names read here match those written in SaveToJson, so the two must change
            // together.
            _startLocationId = jsonNode["StartLocationId"];

            var locationsNode = jsonNode["Locations"].AsArray;

            foreach (KeyValuePair<string, JSONNode> loc in locationsNode)
            {
                _locations.Add(new GameLocation(loc.Value));
            }

            // Indexer assignment adds each key to the initially empty dictionary, because this
            // constructor does not run the parameterless one.
            _connectionsMap[TransitionType.Lifts] = new WorldConnectionsMap(jsonNode["LiftConnections"].AsArray);
            _connectionsMap[TransitionType.Horizontal] = new WorldConnectionsMap(jsonNode["HorizontalConnections"].AsArray);
            _connectionsMap[TransitionType.Ladders] = new WorldConnectionsMap(jsonNode["LadderConnections"].AsArray);
            _connectionsMap[TransitionType.Spaceships] = new WorldConnectionsMap(jsonNode["SpaceshipConnections"].AsArray);
            _connectionsMap[TransitionType.BramfaturaPortals] = new WorldConnectionsMap(jsonNode["PortalConnections"].AsArray);
        }

        public static GameWorldStructure LoadWorldStructure(string path, TextAsset textAsset)
        {
            return new GameWorldStructure(path, JSON.Parse(textAsset.text));
        }

        public void SaveWorldStructure()
        {
            var result = SaveToJson();
            // Overwrites the file at the load path with the serialized JSON text.
            File.WriteAllText(_path, result.ToString());
        }

        public WorldConnectionsMap GetConnectionsMap(TransitionType transitionType)
        {
            return _connectionsMap[transitionType];
        }

        public GameLocation GetLocation(string id)
        {
            for (int i = 0; i < _locations.Count; i++)
            {
                if (_locations[i].UniqueInternalID.Equals(id))
                {
                    return _locations[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the location whose CustomID contains "stage" and has the highest number once
        /// "stage" is removed. Among "stage2", "stage10" and "desc" it returns "stage10". Because
        /// the test is &gt;=, a later location with an equal number wins, and a number of 0 still
        /// counts.
        /// </summary>
        public GameLocation FindLastStage()
        {
            int maxLevel = 0;
            GameLocation lastStage = null;
            foreach (GameLocation location in _locations)
            {
                if (!location.CustomID.Contains("stage"))
                {
                    continue;
                }

                var idStr = location.CustomID.Replace("stage", string.Empty);
                int levelID = ParseHelper.ParseInt(idStr);
                if (levelID >= maxLevel)
                {
                    maxLevel = levelID;
                    lastStage = location;
                }
            }

            return lastStage;
        }

        /// <summary>
        /// Returns the location at the other end of the first connection that touches
        /// currentUniqueId, on either side, ignoring gateway indices. Returns null if nothing in
        /// that map matches.
        /// </summary>
        public GameLocation FindNextLocation(string currentUniqueId, TransitionType transitionType)
        {
            var connectionsMap = GetConnectionsMap(transitionType);
            foreach (LocationConnection connection in connectionsMap.Connections)
            {
                if (connection.From.LocationUniqueId.Equals(currentUniqueId))
                {
                    return GetLocation(connection.To.LocationUniqueId);
                }

                if (connection.To.LocationUniqueId.Equals(currentUniqueId))
                {
                    return GetLocation(connection.From.LocationUniqueId);
                }
            }

            return null;
        }

        public GameLocation GetLocationByCustomID(string id)
        {
            for (int i = 0; i < _locations.Count; i++)
            {
                if (_locations[i].CustomID.Equals(id))
                {
                    return _locations[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a chain for one gateway index by following connections backward. It starts at the
        /// first location with an incoming connection at index and no outgoing one at -index, then
        /// repeatedly steps from a connection's To end to its From location. Example: with
        /// A(-1)→B(1) and B(-1)→C(1), only C qualifies as start, so the result is [C, B, A].
        /// </summary>
        public List<GameLocation> GetLocationsChain(TransitionType transitionType, int index)
        {
            List<GameLocation> result = new List<GameLocation>();
            WorldConnectionsMap map = GetConnectionsMap(transitionType);
            GameLocation start = null;
            for (int i = 0; i < _locations.Count; i++)
            {
                if (!map.HasConnection(_locations[i].UniqueInternalID, false, true, index * -1) && map.HasConnection(_locations[i].UniqueInternalID, true, false, index))
                {
                    start = _locations[i];
                    break;
                }
            }

            // If no location qualifies as a start, the result is an empty list.
            if (start == null)
            {
                return result;
            }

            result.Add(start);

            string nextUniqueID = start.UniqueInternalID;
            do
            {
                bool isComplete = false;
                foreach (LocationConnection locationConnection in map.Connections)
                {
                    if (locationConnection.To.Is(nextUniqueID, index))
                    {
                        isComplete = true;
                        nextUniqueID = locationConnection.From.LocationUniqueId;
                        break;
                    }
                }

                // Setting the empty ID ends the do-while once no connection enters the current
                // location at index.
                if (!isComplete)
                {
                    nextUniqueID = string.Empty;
                }

                if (!string.IsNullOrEmpty(nextUniqueID))
                {
                    GameLocation location = GetLocation(nextUniqueID);
                    result.Add(location);
                }
            } while (!string.IsNullOrEmpty(nextUniqueID));

            return result;
        }

        public void AddLocation(GameLocation gameLocation)
        {
            // Each added location gets a fresh GUID, overwriting any ID it had, and the first
            // location added becomes the start.
            gameLocation.UniqueInternalID = System.Guid.NewGuid().ToString();
            if (_locations.Count == 0)
            {
                _startLocationId = gameLocation.UniqueInternalID;
            }

            _locations.Add(gameLocation);
        }

        public void RemoveLocation(string id)
        {
            GameLocation loc = GetLocation(id);
            if (loc == null)
            {
                return;
            }

            // Removing the start location throws, so another start must be set before it can be
            // removed.
            if (loc.UniqueInternalID.Equals(_startLocationId))
            {
                throw new System.NotImplementedException("Impossible to remove start level.");
            }

            // Connections are cleared from all maps before the location is removed, so none is
            // left referring to its ID.
            foreach (KeyValuePair<TransitionType, WorldConnectionsMap> connectionsMap in _connectionsMap)
            {
                connectionsMap.Value.RemoveConnections(loc.UniqueInternalID);
            }

            int index = _locations.IndexOf(loc);
            _locations.RemoveAt(index);
        }

        /// <summary>
        /// Produces the same shape the JSON constructor reads. In SimpleJSON, AsArray on a missing
        /// key creates the array inside jsonObject, so the locations and each map append directly
        /// into the output.
        /// </summary>
        public JSONNode SaveToJson()
        {
            JSONObject jsonObject = new JSONObject();
            jsonObject["StartLocationId"] = _startLocationId;

            JSONArray locations = jsonObject["Locations"].AsArray;
            foreach (GameLocation gameLocation in _locations)
            {
                locations.Add(gameLocation.SaveToJson());
            }

            _connectionsMap[TransitionType.Lifts].SaveToJson(jsonObject["LiftConnections"].AsArray);
            _connectionsMap[TransitionType.Horizontal].SaveToJson(jsonObject["HorizontalConnections"].AsArray);
            _connectionsMap[TransitionType.Ladders].SaveToJson(jsonObject["LadderConnections"].AsArray);
            _connectionsMap[TransitionType.Spaceships].SaveToJson(jsonObject["SpaceshipConnections"].AsArray);
            _connectionsMap[TransitionType.BramfaturaPortals].SaveToJson(jsonObject["PortalConnections"].AsArray);

            return jsonObject;
        }
    }
}
