/*
 * Space-mode intro for Beacon: once WaitForHUDAndTravel completes, it shows one terminal dialog
 * with the GodBuilders faction portrait, the "ui.triggerdialog.leah" title key and a localized
 * line.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Intro_Beacon", "")]
    public class Beacon_space : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        public IEnumerator GodBuildersContact()
        {
            yield return WaitForHUDAndTravel();
            
            // The portrait comes from the faction registry here, not from the portrait records
            // that the dungeon stages read.
            var portrait = _factions.Get("GodBuilders").Portrait;
            var phrase = string.Format(Localization.Get("ui.dialog.beacon_leah_space"));
            yield return ProcessShowTerminal(
                portrait, 
                "ui.triggerdialog.leah", 
                phrase);
        }
    }
}
