/*
 * Runs alongside CovertOps_stage4 on the same stage4 location and looks up the same emp_room
 * trigger. Checkpoint 0 starts WaitForServer as a separate coroutine and waits until
 * _serverMessageShowed is set. WaitForServer polls each frame. The first time the player is within
 * the trigger radius, it shows one of two JanePortrait dialogs, depending on whether the player
 * holds quest_emiBurner.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN {
    [Scenario("CovertOps", "stage4")]
    public class CovertOps_stage4_optional : BaseDungeonScenario {

        [Save] private bool _serverMessageShowed;

        private TriggerCell _empRoom;


        protected override IEnumerator ProcessScenario() {
            InitializeTriggers();

            foreach (var trigger in _triggers) {
                if (trigger.triggerId == "emp_room") {
                    _empRoom = trigger;
                }
            }
            yield return base.ProcessScenario();
        }

        [Checkpoint(0)]
        private IEnumerator ManageTasks() {
            // If the player dies first, WaitForServer ends without setting the flag, and this
            // checkpoint keeps waiting.
            StartCoroutine(WaitForServer());

            yield return new WaitUntil(() => _serverMessageShowed);
        }

        private IEnumerator WaitForServer() {
            while (true) {
                if (_creatures.Player.CreatureData.Health.Dead) yield break;

                var isPlayerClose = CellPosition.Distance(_creatures.Player.CreatureData.Position, _empRoom.MapObstacle.pos) <= _empRoom.radius;
                var playerHasChip = IsPlayerHasItem("quest_emiBurner");

                if (isPlayerClose) {
                    // The chip is checked at the moment the player arrives. Whether the player
                    // held it earlier is not tracked.
                    var dialogKey = playerHasChip ? "ui.dialog.covertops_jane_target_room" : "ui.dialog.manifesto_jane_mainframe_no_chip";

                    yield return ProcessShowTerminal(
                         Data.JanePortrait,
                         "ui.triggerdialog.jane",
                         Localization.Get(dialogKey));

                    _serverMessageShowed = true;
                    break;
                }
                yield return null;
            }
        }
    }
}
