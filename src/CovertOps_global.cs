/*
 * Runs on every CovertOps location whose id contains "stage". It picks the raid's Bramfatura id,
 * refreshes the HUD qmorphos, spawns land mines and then hands over to the base scenario.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("CovertOps", "any")]
    public class CovertOps_global : BaseDungeonScenario
    {
        protected override IEnumerator ProcessScenario()
        {
            // The mission's own Bramfatura id applies only once CovertOps_qmorph_protection is
            // passed. Before that, the global defense-mission id is used.
            _raidMetadata.BramfaturaId = _storyTriggers.IsPassed("CovertOps_qmorph_protection")
                ? _missions.Get(_raidMetadata).BramfaturaId
                : Data.Global.DefenseMissionsBramfaturaId;

            UI.Get<DungeonHudScreen>().RefreshQmorphos();
            
            SpawnSystem.SpawnLandMines(_turnController, _mapGrid, _mapEntities, _creatures, _itemsOnFloor);
            
            return base.ProcessScenario();
        }
    }
}
