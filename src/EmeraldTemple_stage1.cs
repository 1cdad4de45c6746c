/*
 * Sets up EmeraldTemple stage1. Before the base scenario is entered, it disallows the Baron and
 * raises the minimum qmorphos level to 100. Checkpoint 0 shows the entrance dialog of the
 * quest_john_paul mob class and then spawns four allied squads at the player's position. The
 * squads are generated at the higher of the mission's minimum tech level and Tezctlan's current
 * tech level.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("EmeraldTemple", "stage1")]
    public class EmeraldTemple_stage1 : BaseDungeonScenario
    {
        /// <summary>
        /// Sets the number of SpawnMonsterGroup calls. The loop index is passed along as the group
        /// index.
        /// </summary>
        private const int ALLY_SQUADS_COUNT = 4;
        protected override IEnumerator ProcessScenario()
        {
            _raidMetadata.IsBaronAllowed = false;
            _qmorphosController.SetMinQmorphosLevel(100);
            yield return base.ProcessScenario();
        }

        [Checkpoint(0)]
        private IEnumerator EnteringStage()
        {
            var eventRecord = Data.MobClasses.GetRecord("quest_john_paul");
            // The portrait comes from the quest_john_paul mob class record, not from a faction.
            var portraitDescriptor = Data.Portraits.GetRecord(eventRecord.PortraitId).ContentDescriptor as PortraitDescriptor;

            yield return ProcessShowTerminal(portraitDescriptor, "monster.quest_john_paul_male.name", Localization.Get("ui.dialog.EmeraldTemple_stage1_Johan6_entrance"));

            var mission = _missions.Get(_raidMetadata);
            var faction = _factions.Get("Tezctlan");
            // For example, with MinTechLevel 3 and CurrentTechLevel 5, the squads are generated at
            // level 5.
            var generationLevel = UnityEngine.Mathf.Max(mission.MinTechLevel, faction.CurrentTechLevel);
            var allyTemplates = Data.LocationUnitDrop.Get("EmeraldTemple_Allies");

            for (var i = 0; i < ALLY_SQUADS_COUNT; i++)
            {
                var spawnedAllies = SpawnMonsterGroup(_creatures.Player.CreatureData.Position, allyTemplates, faction, generationLevel, i);

                // Every spawned monster is moved to the player alliance after it spawns, so each
                // squad fights on the player's side.
                foreach (var monster in spawnedAllies)
                    monster.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
            }
        }
    }
}
