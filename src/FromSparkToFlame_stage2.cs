/*
 * Dungeon stage that shows Jane's enter-cabins message once, the first time the stage's checkpoint
 * runs.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("FromSparkToFlame", "stage2")]
    public class FromSparkToFlame_stage2 : BaseDungeonScenario
    {
        /// <summary>
        /// Saved, so the greeting is not repeated after a reload.
        /// </summary>
        [Save] private bool _isPlayerStartedStage;

        [Checkpoint(0)]
        private IEnumerator EnteringStage()
        {
            if (!_isPlayerStartedStage)
            {
                var janeContactMessage =
                    string.Format(Localization.Get("ui.dialog.sparktoflame_jane_enter_cabins"));
                yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
                    janeContactMessage);
                _isPlayerStartedStage = true;
            }
        }
    }
}
