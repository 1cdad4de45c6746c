/*
 * Stores the directed connections for one transition type, each from a gateway of one location to
 * a gateway of another, and reads and writes them as a JSON array. Queries scan the list for
 * matching addresses. AddConnection replaces any connection that leaves from the same source
 * gateway. The removal methods first collect matches and then delete them, so the list is not
 * changed while it is being indexed.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace MELLAFEN
{
    public class WorldConnectionsMap
    {
        [Save]
        private List<LocationConnection> _connections = new List<LocationConnection>();

        public IEnumerable<LocationConnection> Connections => _connections;

        public WorldConnectionsMap()
        {
        }

        public WorldConnectionsMap(JSONArray node)
        {
            foreach (KeyValuePair<string, JSONNode> connection in node)
            {
                _connections.Add(new LocationConnection(connection.Value));
            }
        }

        public void SaveToJson(JSONArray jsonNode)
        {
            foreach (LocationConnection connection in _connections)
            {
                jsonNode.Add(connection.SaveToJson());
            }
        }

        /// <summary>
        /// Drops every connection that starts or ends at the location, on any gateway.
        /// </summary>
        public void RemoveConnections(string locationId)
        {
            List<LocationConnection> items = new List<LocationConnection>();
            for (int i = 0; i < _connections.Count; i++)
            {
                if (_connections[i].From.LocationUniqueId.Equals(locationId) ||
                    _connections[i].To.LocationUniqueId.Equals(locationId))
                {
                    items.Add(_connections[i]);
                }
            }

            foreach (LocationConnection item in items)
            {
                _connections.Remove(item);
            }
        }

        /// <summary>
        /// inCon checks connections arriving at the gateway and outCon checks those leaving it.
        /// With both false the method returns false.
        /// </summary>
        public bool HasConnection(string locationId, bool inCon, bool outCon, int gatewayIndex)
        {
            for (int i = 0; i < _connections.Count; i++)
            {
                if (inCon && _connections[i].To.Is(locationId, gatewayIndex))
                {
                    return true;
                }

                if (outCon && _connections[i].From.Is(locationId, gatewayIndex))
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasConnection(LocationAddress locationAddress, bool inCon, bool outCon)
        {
            for (int i = 0; i < _connections.Count; i++)
            {
                if (inCon && _connections[i].To.Is(locationAddress))
                {
                    return true;
                }

                if (outCon && _connections[i].From.Is(locationAddress))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts distinct gateway indices the location uses, not connections. Two connections
        /// entering at gateway 0 plus one leaving at gateway 1 give 2. Incoming and outgoing
        /// indices share one list, so a gateway used both ways counts once.
        /// </summary>
        public int GetConnectionsCount(string locationId, bool inCon = true, bool outCon = true)
        {
            List<int> freejoints = new List<int>(4);
            for (int i = 0; i < _connections.Count; i++)
            {
                if (inCon && _connections[i].To.LocationUniqueId.Equals(locationId))
                {
                    int indx = _connections[i].To.GatewayIndex;
                    if (freejoints.IndexOf(indx) == -1)
                    {
                        freejoints.Add(indx);
                    }
                }

                if (outCon && _connections[i].From.LocationUniqueId.Equals(locationId))
                {
                    int indx = _connections[i].From.GatewayIndex;
                    if (freejoints.IndexOf(indx) == -1)
                    {
                        freejoints.Add(indx);
                    }
                }
            }

            return freejoints.Count;
        }

        /// <summary>
        /// Removes only connections that enter the location; those that leave it stay.
        /// </summary>
        public void RemoveEntryConnections(string locationId)
        {
            List<LocationConnection> items = new List<LocationConnection>();
            for (int i = 0; i < _connections.Count; i++)
            {
                if (_connections[i].To.LocationUniqueId.Equals(locationId))
                {
                    items.Add(_connections[i]);
                }
            }

            foreach (LocationConnection item in items)
            {
                _connections.Remove(item);
            }
        }

        /// <summary>
        /// Does nothing when the exact connection already exists. Otherwise it removes every
        /// connection leaving the same source gateway, whatever its target, and then appends the
        /// new one. With A:0→B:1 present, adding A:0→C:2 leaves only A:0→C:2.
        /// </summary>
        public void AddConnection(GameLocation @from, int fromGatewayIndex, GameLocation to, int toGatewayIndex)
        {
            if (IsConnectionExist(@from, fromGatewayIndex, to, toGatewayIndex))
            {
                return;
            }

            List<LocationConnection> toDestroy = new List<LocationConnection>();
            for (int i = 0; i < _connections.Count; i++)
            {
                if (_connections[i].From.Is(@from.UniqueInternalID, fromGatewayIndex))
                {
                    toDestroy.Add(_connections[i]);
                }
            }

            foreach (var connection in toDestroy)
            {
                _connections.Remove(connection);
            }

            _connections.Add(new LocationConnection(new LocationAddress(@from.UniqueInternalID, fromGatewayIndex),
                new LocationAddress(to.UniqueInternalID, toGatewayIndex)));
        }

        /// <summary>
        /// Both ends must match exactly, so a connection in the opposite direction does not count.
        /// </summary>
        private bool IsConnectionExist(GameLocation from, int fromIndex, GameLocation to, int toIndex)
        {
            for (int i = 0; i < _connections.Count; i++)
            {
                if (_connections[i].From.Is(from.UniqueInternalID, fromIndex) &&
                    _connections[i].To.Is(to.UniqueInternalID, toIndex))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
