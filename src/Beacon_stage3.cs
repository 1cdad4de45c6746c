/*
 * Stage 3 of Beacon tracks the quest colnodes and the matrix server. When a processed action point
 * finds no living colnode, it records the kill, clears the custom stage and flags a comment. After
 * that, using the matrix server button once sends the player to the location with custom ID
 * "stage4". The checkpoint coroutine polls every frame. If the "Beacon_issahar_killed" story
 * trigger has passed, which Beacon stage 4 sets when leaving, it shows a dialog, kills every
 * VictimFaction monster, marks the win condition passed and stops. Otherwise it plays the
 * colnodes-dead comment whenever that is flagged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Beacon", "stage3")]
    public class Beacon_stage3 : BaseDungeonScenario
    {
        private readonly string _questColnodesId = "elite_civ_colnode";
        private readonly string _matrixStationId = "matrix_server";
        
        /// <summary>
        /// Not saved: it is found again on each ProcessScenario from an objective with id
        /// "matrix_server" that has an ObstacleButton.
        /// </summary>
        private ObstacleButton _matrixButton;
        
        [Save] private bool _wasColnodesKilled = false;
        [Save] private bool _wasPlayerTeleported = false;
        [Save] private bool _shouldCommentColnodesKilled = false;

        protected override IEnumerator ProcessScenario()
        {
            // When the player comes back with the story trigger passed while a changed mercenary
            // is active, the original mercenary is restored before anything else runs.
            if (_mercenaries.ChangedMercenary != null && _storyTriggers.IsPassed("Beacon_issahar_killed"))
            {
                _creatures.Player.SetOriginalMercenary();
            }
            
            foreach (var objective in _mapObstacles.Objectives)
            {
                // If several objectives match, the last one found is kept.
                if (objective.ObjectiveId == _matrixStationId && objective.MapObstacle.HasComponent<ObstacleButton>())
                {
                    _matrixButton = objective.MapObstacle.GetComponent<ObstacleButton>();
                }
            }

            if (_matrixButton == null)
            {
                Debug.LogError("No matrix server in dungeon!");
            }
            else
            {
                // Subscribed here and removed in OnDisable.
                _matrixButton.OnUsed += OnButtonUsed;
            }
            
            return base.ProcessScenario();
        }

        private void OnDisable()
        {
            if (_matrixButton != null)
            {
                _matrixButton.OnUsed -= OnButtonUsed;
            }
        }

        private void OnButtonUsed()
        {
            // Presses are ignored until all colnodes are dead, and ignored again after the first
            // teleport, so repeated use does nothing.
            if (!_wasColnodesKilled || _wasPlayerTeleported)
            {
                return;
            }
            
            _wasPlayerTeleported = true;
            var stage4Location = _raidMetadata.World.GetLocationByCustomID("stage4");
            // Finishes this raid with no transition and addresses the stage4 location by its
            // internal id.
            InvokeLocationFinishRaid(TransitionType.None, new LocationAddress (stage4Location.UniqueInternalID, 0));
        }

        public override void ProcessOnActionPointProcessed()
        {
            // Once the kill is latched, the monster scan is skipped on every later action point.
            if (_wasColnodesKilled)
            {
                return;
            }
            
            // Any living colnode ends the check early. With none alive, including a map that never
            // had any, the kill is recorded on the first call.
            foreach (var monster in _creatures.Monsters)
            {
                if (monster.CreatureData.MobClassId == _questColnodesId && monster.CreatureData.Health.Alive)
                {
                    return;
                }
            }

            _wasColnodesKilled = true;
            _shouldCommentColnodesKilled = true;
            // Clears the "KillColnodes" custom stage that Beacon stage 2 set.
            _raidMetadata.CustomStage = "";
        }
        
        [Checkpoint(0)]
        public IEnumerator CheckColnodes()
        {
            while (true)
            {
                // Checked before the colnode comment on every frame. Once the trigger has passed,
                // the ending runs and the break ends the coroutine.
                if (_storyTriggers.IsPassed("Beacon_issahar_killed"))
                {
                    var phrase = Localization.Get("ui.dialog.beacon_jane_after_issahar_death");
                    yield return ProcessShowTerminal(
                        Data.JanePortrait, 
                        "ui.triggerdialog.jane", 
                        phrase);

                    var colnodes = new List<Creature>();
                    // Selects by alliance, so every monster in the VictimFaction alliance is
                    // killed, not only those with the colnode class id.
                    foreach (var monster in _creatures.Monsters)
                    {
                        if (monster.CreatureData.CreatureAlliance == CreatureAlliance.VictimFaction)
                        {
                            colnodes.Add(monster);
                        }
                    }
                    
                    foreach (var colnode in colnodes)
                    {
                        colnode.CreatureData.Health.SetInvulnerability(false);
                        colnode.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.Exploded;
                        colnode.CreatureData.Health.Value = 0;
                    }

                    _raidMetadata.WinCondition.SetWinConditionPassed(true);
                    break;
                }

                if (_shouldCommentColnodesKilled)
                {
                    var portrait = _factions.Get("CivilUnity").Portrait;
                    var phrase = Localization.Get("ui.dialog.beacon_issahar_after_colnodes_dead");
                    yield return ProcessShowTerminal(
                        portrait, 
                        "ui.triggerdialog.issahar", 
                        phrase);
                    
                    // Cleared after the dialog so the comment plays once per flag.
                    _shouldCommentColnodesKilled = false;   
                }
                
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
