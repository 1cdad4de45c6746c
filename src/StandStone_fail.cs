/*
 * Failure outcome for the stand-stones mission. It finds the first station owned by Sunlight that
 * is uncapturable by default, reveals the Emeraldlight faction with that station's id and half the
 * maximum reputation, and then locks Sunlight. If no such station exists, null is passed as the
 * station id.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Fail_StandStones", "")]
    public class StandStone_fail : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        public IEnumerator Process()
        {
            var sunlightFaction = _factions.Get("Sunlight");
            string stationEnclaveUniqueId = null;
            foreach (var station in _stations.Values)
            {
                if (station.OwnerFactionId == sunlightFaction.Id && station.UncapturableByDefault)
                {
                    stationEnclaveUniqueId = station.Id;
                    break;
                }
            }
            FactionSystem.RevealFaction(_factions, _missions, _stations, _travelMetadata, _spaceTime, "Emeraldlight", stationEnclaveUniqueId, Data.Global.MaxReputation / 2f);
            FactionSystem.LockFaction(_factions, _missions, _stations, _spaceTime, _travelMetadata, _news, sunlightFaction.Id ,"Emeraldlight");
            yield break;
        }
    }
}
