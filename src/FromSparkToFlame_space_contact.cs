/*
 * Space-mode contact step that waits for the HUD and travel, then shows two terminal messages in
 * turn. The first uses the CResistance faction portrait under the issahar title, and the second
 * comes from Jane. Each message is awaited before the next one starts.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Contact_FromSparkToFlame", "")]
    public class FromSparkToFlame_space_contact : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator TriggerContact()
        {
            yield return WaitForHUDAndTravel();
            // The faction record is used here only for its portrait.
            var playerFaction = _factions.Get(FactionIdCodes.CResistance);
            var factionDescriptor = playerFaction.Portrait;
            var contactMessage = string.Format(Localization.Get("ui.dialog.sparktoflame_issahar_space"));
            yield return ProcessShowTerminal(factionDescriptor, "ui.triggerdialog.issahar", contactMessage);

            var janeContactMessage = string.Format(Localization.Get("ui.dialog.sparktoflame_jane_space"));
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeContactMessage);
        }
    }
}
