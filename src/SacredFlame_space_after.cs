/*
 * Waits for the HUD and travel to finish, then shows a victory speech on the terminal with a
 * faction portrait.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Outro_SacredFlame", "")]
    public class SacredFlame_space_after : BaseSpacemodeScenario
    {
        [Checkpoint(1)]
        public IEnumerator After()
        {
            yield return WaitForHUDAndTravel();

            var messageStr = Localization.Get("ui.dialog.sacredflame_promesefs_space_victory_speech");
            // The as cast yields null if the record's descriptor is not a PortraitDescriptor.
            var portrait = Data.Portraits.GetRecord("faction_GodBuilders_Promesefs").ContentDescriptor as PortraitDescriptor;
            yield return ProcessShowTerminal(portrait, "ui.triggerdialog.promesefs", messageStr);
        }
    }
}
