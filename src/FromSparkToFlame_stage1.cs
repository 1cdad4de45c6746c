/*
 * Dungeon stage that watches the quest terminals tagged chipTerminal and treats the chip as
 * installed once any of them stops being interactable. Until that happens the elevators are
 * blocked. Once it happens the custom stage moves from HackTerminal to FindReactor. The
 * turn-change override and the per-frame checkpoint loop share the installed flag and the comment
 * flag. Whichever of them sees the change first sets both flags, and the loop then plays the AnCom
 * and Jane messages once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("FromSparkToFlame", "stage1")]
    public class FromSparkToFlame_stage1 : BaseDungeonScenario
    {
        /// <summary>
        /// Saved, so a reload after installation neither replays the switch nor re-blocks the
        /// elevators.
        /// </summary>
        [Save] private bool _wasChipInstalled;
        /// <summary>
        /// Filled once in InitializeQuestTerminal; this list is the only source that
        /// IsChipInstalled reads.
        /// </summary>
        private readonly List<QuestInteractiveStorage> _terminalStoragesList = new List<QuestInteractiveStorage>();
        /// <summary>
        /// Not saved; it is set when the chip is first detected and cleared once the loop starts
        /// the messages.
        /// </summary>
        private bool _shouldCommentChipInserted;

        protected override IEnumerator ProcessScenario()
        {
            // The terminals must be collected before the base scenario runs the checkpoints that
            // poll them.
            InitializeQuestTerminal();
            // The default is set only when the value is empty, so a stage name that is already
            // set, such as FindReactor, is kept.
            if (string.IsNullOrEmpty(_raidMetadata.CustomStage))
            {
                _raidMetadata.CustomStage = "HackTerminal";
            }

            yield return base.ProcessScenario();
        }

        private void InitializeQuestTerminal()
        {
            foreach (var objectiveObstacle in _mapObstacles.Objectives)
            {
                if (objectiveObstacle.ObjectiveId == "chipTerminal")

                {
                    _terminalStoragesList.Add(objectiveObstacle.MapObstacle.GetComponent<QuestInteractiveStorage>());
                }
            }

            // With an empty list, IsChipInstalled always returns false, so the elevators stay
            // blocked.
            if (_terminalStoragesList.Count == 0)
            {
                Debug.LogError("There is no quest terminal on the stage");
                return;
            }
        }

        public override void ProcessOnTurnChanged()
        {
            // Does the same state change as CheckChipState but without resetting the UI, catching
            // an installation that happens between turns.
            if (!_wasChipInstalled && IsChipInstalled())
            {
                _wasChipInstalled = true;
                _raidMetadata.CustomStage = "FindReactor";
                _shouldCommentChipInserted = true;
            }

            base.ProcessOnTurnChanged();
        }

        private void CheckChipState()
        {
            if (!_wasChipInstalled && IsChipInstalled())
            {
                _wasChipInstalled = true;
                _raidMetadata.CustomStage = "FindReactor";
                _shouldCommentChipInserted = true;
                // Returns the UI to its default view when the change is caught inside the frame
                // loop.
                UI.BackToDefault();
            }

            // Reapplied every frame: the elevators are blocked while the chip is not installed and
            // unblocked after.
            ToggleElevatorsBlock(!_wasChipInstalled);
        }

        [Checkpoint(0)]
        private IEnumerator BeforeChipInstallment()
        {
            while (true)
            {
                CheckChipState();
                // This check runs before the exit check, so the frame that detects installation
                // still plays both messages before the loop ends.
                if (_shouldCommentChipInserted)
                {
                    _shouldCommentChipInserted = false;
                    var faction = _factions.Get(FactionIdCodes.AnCom);
                    var ancomDescriptor = faction.Portrait;
                    var ancomContactMessage = string.Format(Localization.Get("ui.dialog.sparktoflame_ancom_chip_placed"));
                    yield return ProcessShowTerminal(ancomDescriptor, "faction." + faction.Id + ".name",
                        ancomContactMessage);

                    var janeContactMessage =
                        string.Format(Localization.Get("ui.dialog.sparktoflame_jane_after_chip"));
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
                        janeContactMessage);
                }

                if (_wasChipInstalled)
                {
                    yield break;
                }

                // Waits one frame before polling again.
                yield return null;
            }
            // ReSharper disable once IteratorNeverReturns
        }

        private bool IsChipInstalled()
        {
            foreach (var terminalStorage in _terminalStoragesList)
            {
                // A single non-interactable terminal is enough to count as installed.
                if (!terminalStorage.IsInteractable)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
