/*
 * Space-mode intro for SacredFlame: waits for the HUD and travel, then shows one greeting on a
 * terminal with the Promesefs portrait taken from the portrait records.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Intro_SacredFlame", "")]
    public class SacredFlame_space_before : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        public IEnumerator Greeting()
        {
            yield return WaitForHUDAndTravel();
            
            var phrase = Localization.Get("ui.dialog.sacredflame_promesefs_space_greeting");
            var portrait = Data.Portraits.GetRecord("faction_GodBuilders_Promesefs").ContentDescriptor as PortraitDescriptor;
            yield return ProcessShowTerminal(
                portrait, 
                "ui.triggerdialog.promesefs", 
                phrase);
        }
    }
}
