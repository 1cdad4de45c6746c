/*
 * Space-mode scenario step that waits for the HUD and travel, then shows Jane's enough-power
 * message. After that message it unblocks the FromSparkToFlame mission.
 */
using System.Collections;
using System.Linq;

namespace MELLAFEN
{
    [Scenario("Intro_FromSparkToFlame", "")]
    public class FromSparkToFlame_space_before : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator JaneContact()
        {
            yield return WaitForHUDAndTravel();
            var janeContactMessage =
                string.Format(Localization.Get("ui.dialog.sparktoflame_jane_enough_power_msg"));
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
                janeContactMessage);

            // First() throws if no mission has this StoryId. Clearing IsBlocked undoes the block
            // set by the prepare step.
            Mission mission = _missions.Values.First(m => m.StoryId == "FromSparkToFlame");
            mission.IsBlocked = false;
        }
    }
}
