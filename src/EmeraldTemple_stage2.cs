/*
 * Sets up EmeraldTemple stage2 the same way as stage1, but with two allied squads. The entrance
 * message comes from Tezctlan, whose faction is cached in ProcessScenario.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("EmeraldTemple", "stage2")]
    public class EmeraldTemple_stage2 : BaseDungeonScenario
    {
        private const int ALLY_SQUADS_COUNT = 2;
        /// <summary>
        /// Set in ProcessScenario before base.ProcessScenario is entered, so checkpoint 0 can read
        /// its portrait and id.
        /// </summary>
        private Faction _tezctlan;
        
        protected override IEnumerator ProcessScenario()
        {
            _raidMetadata.IsBaronAllowed = false;
            _qmorphosController.SetMinQmorphosLevel(100);
            _tezctlan = _factions.Get("Tezctlan");
            yield return base.ProcessScenario();
        }

        [Checkpoint(0)]
        private IEnumerator EnteringStage()
        {
            yield return ProcessShowTerminal(
                _tezctlan.Portrait,
                $"faction.{_tezctlan.Id}.name",
                Localization.Get("ui.dialog.EmeraldTemple_stage2_Tezctlan_entrance"));
            
            var mission = _missions.Get(_raidMetadata);
            var faction = _factions.Get("Tezctlan");
            // The higher level wins. A mission minimum of 4 against a faction level of 2 gives
            // level 4.
            var generationLevel = UnityEngine.Mathf.Max(mission.MinTechLevel, faction.CurrentTechLevel);
            var allyTemplates = Data.LocationUnitDrop.Get("EmeraldTemple_Allies");

            for (var i = 0; i < ALLY_SQUADS_COUNT; i++)
            {
                // Each group spawns around the player's current position. The index i runs through
                // 0 and 1.
                var spawnedAllies = SpawnMonsterGroup(_creatures.Player.CreatureData.Position, allyTemplates, faction, generationLevel, i);

                foreach (var monster in spawnedAllies)
                    monster.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
            }
        }
    }
}
