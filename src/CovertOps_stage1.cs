/*
 * At checkpoint 0 of a CovertOps stage1 location, shows the arrival message once with JanePortrait
 * and the jane dialog caption.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("CovertOps", "stage1")]
    public class CovertOps_stage1 : BaseDungeonScenario
    {
        [Checkpoint(0)]
        private IEnumerator Arrival()
        {
            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane",
                Localization.Get("ui.dialog.covertops_jane_on_arrival"));
        }
    }
}
