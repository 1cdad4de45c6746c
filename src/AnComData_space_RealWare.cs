/*
 * Space-mode scenario that waits for the HUD and travel, then shows the RealWare faction's
 * localized data-received reply in a terminal under its portrait and its faction name key.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("RealWare_Received_Data", "")]
    public class AnComData_space_RealWare : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator AnComDataReceiveReaction()
        {
            yield return WaitForHUDAndTravel();
            var faction = _factions.Get("RealWare");
            var msg = string.Format(Localization.Get("ui.dialog.return_ancom_data.RealWare2"));
            yield return ProcessShowTerminal(faction.Portrait, "faction."+faction.Id+".name", msg);
        }
    }
}
