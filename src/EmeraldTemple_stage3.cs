/*
 * Runs EmeraldTemple stage3 as an escort of the quest_john_paul monster. ProcessScenario locates
 * that monster, its portrait and Tezctlan. Checkpoint 0 shows its entrance dialog and spawns one
 * allied squad, and checkpoint 1 waits until the monster has been seen. The action-point hook
 * records the first sighting. Once the monster joins the player alliance, the hook sets
 * _missionComplete and starts FinishMission, which shows two dialogs and finishes the raid.
 * Killing the monster fails the raid instead.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("EmeraldTemple", "stage3")]
    public class EmeraldTemple_stage3 : BaseDungeonScenario
    {
        private const int ALLY_SQUADS_COUNT = 1;
        
        /// <summary>
        /// Set by ProcessOnActionPointProcessed, and polled by checkpoint 1.
        /// </summary>
        [Save] private bool _johanWasSeen;
        /// <summary>
        /// Stops the action-point hook from starting FinishMission more than once.
        /// </summary>
        [Save] private bool _missionComplete;
        
        private Monster _johanSixth;
        private Faction _tezctlan;
        private PortraitDescriptor _johanPortrait;
        
        
        protected override IEnumerator ProcessScenario()
        {
            _raidMetadata.IsBaronAllowed = false;
            _qmorphosController.SetMinQmorphosLevel(100);
            // Takes the first monster with that class id. The cast expects the creature to be a
            // Monster.
            _johanSixth = (Monster)_creatures.Monsters.FirstOrDefault(m => m.CreatureData.MobClassId == "quest_john_paul");
            
            if (_johanSixth == null)
            {
                // Ending here means base.ProcessScenario is never entered for this scenario.
                Debug.LogError("JohanSixth does not exist on this stage. Check the spawn conditions.");
                yield break;
            }

            var eventRecord = Data.MobClasses.GetRecord("quest_john_paul");
            _johanPortrait = Data.Portraits.GetRecord(eventRecord.PortraitId).ContentDescriptor as PortraitDescriptor;
            _tezctlan = _factions.Get("Tezctlan");
            
            yield return base.ProcessScenario();
        }

        [Checkpoint(0)]
        private IEnumerator EnteringStage()
        {
            yield return ProcessShowTerminal(_johanPortrait, "monster.quest_john_paul_male.name", Localization.Get("ui.dialog.EmeraldTemple_stage3_Johan6_entrance"));
            
            var mission = _missions.Get(_raidMetadata);
            var faction = _factions.Get("Tezctlan");
            var generationLevel = UnityEngine.Mathf.Max(mission.MinTechLevel, faction.CurrentTechLevel);
            var allyTemplates = Data.LocationUnitDrop.Get("EmeraldTemple_Allies");

            for (var i = 0; i < ALLY_SQUADS_COUNT; i++)
            {
                var spawnedAllies = SpawnMonsterGroup(_creatures.Player.CreatureData.Position, allyTemplates, faction, generationLevel, i);

                foreach (var monster in spawnedAllies)
                    monster.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
            }
        }

        [Checkpoint(1)]
        private IEnumerator JohanIsSeen()
        {
            // Checks once per frame until the action-point hook sets the flag.
            while (!_johanWasSeen)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return ProcessShowTerminal(_johanPortrait, "monster.quest_john_paul_male.name", Localization.Get("ui.dialog.EmeraldTemple_stage3_Johan6_temple_enter"));
        }
        
        public override void ProcessMonsterKilled(Creature creature)
        {
            // Compares against the cached monster's reference, so deaths of other creatures are
            // ignored here.
            if (creature == _johanSixth)
            {
                CombatLogSystem.AddMessageEntry(_raidMetadata, _combatLog, "ui.combatlog.FailMissionEscort", Colors.Red);
                InvokeFailRaid(HealthInfo.DeathReason.MissionFailed);
            }
        }
        
        public override void ProcessOnActionPointProcessed()
        {
            if (_missionComplete)
                return;

            // The alliance change is the success signal. It is checked before the sighting, so a
            // monster that turns allied without being seen still finishes the mission.
            if (_johanSixth.CreatureData.CreatureAlliance == CreatureAlliance.PlayerAlliance)
            {
                _missionComplete = true;

                StartCoroutine(FinishMission());
            }
            else if (!_johanWasSeen && _johanSixth.IsSeenByPlayer)
            {
                _johanWasSeen = true;
            }
        }

        private IEnumerator FinishMission()
        {
            yield return ProcessShowTerminal(_tezctlan.Portrait, $"faction.{_tezctlan.Id}.name", Localization.Get("ui.dialog.EmeraldTemple_stage3_Tezctlan_skull_activated"));
            yield return ProcessShowTerminal(_johanPortrait, "monster.quest_john_paul_male.name", Localization.Get("ui.dialog.EmeraldTemple_stage3_Johan6_defeat"));

            // One frame passes after the last dialog before the raid finishes.
            yield return new WaitForEndOfFrame();
            InvokeFinishRaid();
        }
    }
}
