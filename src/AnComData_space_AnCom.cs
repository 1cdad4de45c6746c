/*
 * Space-mode scenario that waits for the HUD and travel, then shows the AnCom faction's localized
 * data-received reply in a terminal under its portrait and faction name key, followed by a second
 * localized line from Jane.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("AnCom_Received_Data", "")]
    public class AnComData_space_AnCom : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator AnComDataReceiveReaction()
        {
            yield return WaitForHUDAndTravel();
            var faction = _factions.Get("AnCom");
            var msg = string.Format(Localization.Get("ui.dialog.return_ancom_data.AnCom2"));
            yield return ProcessShowTerminal(faction.Portrait, "faction."+faction.Id+".name", msg);
            var janeMsg = string.Format(Localization.Get("ui.dialog.spacemodetutorial_12"));
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeMsg);
        }
    }
}
