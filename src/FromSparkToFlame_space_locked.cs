/*
 * Space-mode step that waits for the HUD and travel, then shows Jane's no-power message. It
 * changes no mission or story state.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Locked_FromSparkToFlame", "")]
    public class FromSparkToFlame_space_locked : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator LockedScenario()
        {
            yield return WaitForHUDAndTravel();
            var janeContactMessage =
                string.Format(Localization.Get("ui.dialog.sparktoflame_jane_no_power_msg"));
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
                janeContactMessage);
        }
    }
}
