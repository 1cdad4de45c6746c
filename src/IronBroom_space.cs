/*
 * Waits for the HUD and travel step, then shows the CResistance faction portrait with the
 * localized Issahar space dialog under the Issahar trigger-dialog title, as checkpoint 0.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Intro_IronBroom", "")]
    public class IronBroom_space : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        public IEnumerator IssaharContact()
        {
            yield return WaitForHUDAndTravel();
            
            var faction = _factions.Get("CResistance");
            var text = Localization.Get("ui.dialog.ironbroom_issahar_space");
            yield return ProcessShowTerminal(
                faction.Portrait, 
                "ui.triggerdialog.issahar",
                text);
        }
    }
}
