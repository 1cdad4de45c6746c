/*
 * Shows Jane's "elevator blocked" dialog the first time the player comes within distance 4 of the
 * down elevator without the red chip; arriving with the chip sets the same flag with no dialog.
 * Checkpoint 0 starts the watcher as a separate coroutine and waits on the saved
 * _liftMessageShowed flag, so the checkpoint ends once either case has happened.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Manifesto", "stage1")]
    public class Manifesto_stage1_optional : BaseDungeonScenario
    {
        [Save] private bool _liftMessageShowed;
        
        [Checkpoint(0)]
        private IEnumerator ManageTasks()
        {
            StartCoroutine(WaitForLift());

            yield return new WaitUntil(() => _liftMessageShowed);
        }
        
        private IEnumerator WaitForLift()
        {
            InteractElevator elevator = null;
            foreach (var ov in _mapObstacles.Elevators)
            {
                if (ov.IsElevatorGoesDown())
                {
                    elevator = ov;
                    break;
                }
            }

            if (elevator == null)
            {
                Debug.LogError("Elevator doesn't exist!");
                yield break;
            }

            while (true)
            {
                // The watcher stops without setting the flag if the player is missing or dead.
                if(_creatures.Player == null || _creatures.Player.CreatureData.Health.Dead)
                {
                    yield break;
                }

                var timeToShow = CellPosition.Distance(_creatures.Player.CreatureData.Position, elevator.MapObstacle.pos) <= 4;
                // Possession is read fresh from the inventory each frame, independent of
                // Manifesto_stage1's flag.
                var isChipObtained = IsPlayerHasItem("quest_redChip");
                if (timeToShow)
                {
                    if (isChipObtained)
                    {
                        _liftMessageShowed = true;
                        break;
                    }
                    yield return ProcessShowTerminal(
                        Data.JanePortrait,
                        "ui.triggerdialog.jane",
                        Localization.Get("ui.dialog.manifesto_jane_elevator_blocked"));
                    _liftMessageShowed = true;
                    break;
                }

                yield return null;
            }
        }
    }
}
