/*
 * Stage 4 of Beacon turns the player into the "quest_merc_phantom" mercenary with a Matrix effect
 * and gives a Matrix effect to each monster that lacks one. It also listens to the health of the
 * monster with class "quest_CivilUnity_issachar". When that health falls to a quarter or less, the
 * handler flags the defeat. The checkpoint coroutine then shows a dialog, kills the creature,
 * waits, passes the "Beacon_issahar_killed" trigger and returns the player to the stage3 location.
 * Saved flags make the conversion and the exit happen once across reloads.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Beacon", "stage4")]
    public class Beacon_stage4 : BaseDungeonScenario
    {
        private readonly string _playerIllusionClassId = "quest_merc_phantom";
        private readonly string _issaharId = "quest_CivilUnity_issachar";
        
        private Monster _issahar;
        
        /// <summary>
        /// Saved so the mercenary swap and its Matrix effect are applied only on the first run of
        /// this stage.
        /// </summary>
        [Save] private bool _isPlayerIllusion = false;
        [Save] private bool _isIssaharDefeated = false;
        [Save] private bool _shouldCommentIssaharDefeat = false;

        protected override IEnumerator ProcessScenario()
        {
            ConvertPlayerToIllusion();
            InitIssahar();
            SetMonstersMatrix();
            
            return base.ProcessScenario();
        }

        private void ConvertPlayerToIllusion()
        {
            if (_isPlayerIllusion)
            {
                return;
            }
            
            CreatureSystem.ChangeMercenary(_perkFactory, _difficulty, _creatures.Player, _playerIllusionClassId, _creatures.Player.CreatureData.BodyTypeId);
            _creatures.Player.CreatureData.EffectsController.Add(new Matrix(), true);
            _isPlayerIllusion = true;
        }
        
        private void InitIssahar()
        {
            if (_isIssaharDefeated) //prevent scripts re-run
            {
                // On a reload after the defeat was recorded, the stage exits to stage3 at once,
                // without finding the creature or reattaching the handler.
                ExitLevel();
                return;
            }
            
            // If more than one monster matches, the last one is kept.
            foreach (var monster in _creatures.Monsters)
            {
                if (monster.CreatureData.MobClassId == _issaharId)
                {
                    _issahar = (Monster)monster;
                }
            }

            if (_issahar == null)
            {
                Debug.LogError("No issahar on the stage!");
            }
            
            // The handler is detached in OnDisable.
            _issahar.CreatureData.Health.OnValueChanged += IssaharHealthChanged;
        }
        
        private void SetMonstersMatrix()
        {
            foreach (var creature in _creatures.Monsters)
            {
                // The check keeps a monster from getting a second Matrix effect when it already
                // has one.
                if (!creature.CreatureData.EffectsController.HasAnyEffect<Matrix>())
                {
                    creature.CreatureData.EffectsController.Add(new Matrix(), true);
                }
            }
        }
        
        private void OnDisable()
        {
            if (_issahar != null)
            {
                _issahar.CreatureData.Health.OnValueChanged -= IssaharHealthChanged;
            }
        }

        [Checkpoint(0)]
        private IEnumerator CheckIssahar()
        {
            // Called once when the checkpoint starts, before the polling loop.
            MakeAllMonstersHunt();
            
            while (true)
            {
                if (_shouldCommentIssaharDefeat)
                {
                    var phrase = Localization.Get("ui.dialog.beacon_promesefs_killing_issahar");
                    var promesefsPortrait = Data.Portraits.GetRecord("faction_GodBuilders_Promesefs")
                        .ContentDescriptor as PortraitDescriptor;
                    yield return ProcessShowTerminal(
                        promesefsPortrait,
                        "ui.triggerdialog.promesefs", 
                        phrase);
                    
                    // Short pauses around the kill: 0.2 s after the dialog closes, then 1.5 s
                    // before leaving the level.
                    yield return new WaitForSeconds(0.2f);

                    _issahar.CreatureData.Health.SetInvulnerability(false);
                    _issahar.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.Exploded;
                    _issahar.CreatureData.Health.Value = 0;
                    
                    yield return new WaitForSeconds(1.5f);
                    
                    // The loop has no break; clearing the flag is what keeps this block from
                    // running again.
                    _shouldCommentIssaharDefeat = false;
                    ExitLevel();
                }
                
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Fires on every health change but acts only once: it returns while Health.Percent stays
        /// above 0.25, and it returns after the defeat has been recorded.
        /// </summary>
        private void IssaharHealthChanged(int value)
        {
            if (_isIssaharDefeated || _issahar.CreatureData.Health.Percent > 0.25f)
            {
                return;
            }

            _isIssaharDefeated = true;
            _shouldCommentIssaharDefeat = true;
        }

        private void ExitLevel()
        {
            // Passed only if not yet passed, so reaching this from both InitIssahar and the
            // coroutine does not pass it twice.
            if (!_storyTriggers.IsPassed("Beacon_issahar_killed"))
            {
                _storyTriggers.Pass("Beacon_issahar_killed");   
            }
            
            var stage3Location = _raidMetadata.World.GetLocationByCustomID("stage3");
            // Returns to the stage3 location, where the passed trigger starts that stage's ending.
            InvokeLocationFinishRaid(TransitionType.None, new LocationAddress(stage3Location.UniqueInternalID, 0));
        }
    }
}
