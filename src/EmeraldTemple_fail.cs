/*
 * Handles a failed EmeraldTemple in space mode. It finds the first uncapturable station owned by
 * ChurchRevelation and reveals ChurchGannix there at half the maximum reputation. It then locks
 * ChurchRevelation, passing ChurchGannix as the second faction id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Fail_EmeraldTemple", "")]
    public class EmeraldTemple_fail : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        public IEnumerator Process()
        {
            var faction = _factions.Get("ChurchRevelation");
            var stationId = "";

            foreach (var station in _stations.Values)
            {
                if (station.OwnerFactionId == faction.Id && station.UncapturableByDefault)
                {
                    stationId = station.Id;
                    break;
                }
            }

            FactionSystem.RevealFaction(_factions, _missions, _stations, _travelMetadata, _spaceTime,
                "ChurchGannix", stationId, Data.Global.MaxReputation / 2f);

            FactionSystem.LockFaction(_factions, _missions, _stations, _spaceTime, _travelMetadata, _news, faction.Id,
                "ChurchGannix");
            
            yield break;
        }
    }
}
