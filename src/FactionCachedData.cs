/*
 * State-registered cache of faction relations, station lists and station missions, keyed by string
 * ids. Both lookup methods index the dictionary directly, so an unknown first faction id throws
 * KeyNotFoundException rather than returning false.
 */
using System.Collections.Generic;
namespace MELLAFEN
{
    [RegisterInState]
    public class FactionCachedData
    {
        public bool IsFriends(string factionId1, string factionId2)
        {
            return this.factionFriends[factionId1].Contains(factionId2);
        }
        public bool IsTradePartners(string factionId1, string factionId2)
        {
            return this.factionsTradePartners[factionId1].Contains(factionId2);
        }
        public Dictionary<string, List<string>> factionFriends = new();
        public Dictionary<string, List<Station>> stationNeighbours = new();
        public Dictionary<string, List<string>> factionsTradePartners = new();
        public Dictionary<string, List<Station>> factionsOwnedStations = new();
        public Dictionary<string, Mission> stationMissions = new();
    }
}
