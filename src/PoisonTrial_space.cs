/*
 * Space-mode intro for the poison trial: after the HUD and travel wait, the Tezctlan faction shows
 * one localized terminal message under its portrait and name key.
 */
using System.Collections;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Scenario("Intro_PoisonTrial", "")]
    public class PoisonTrial_space : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator ProceedSpaceScenario()
        {
            yield return WaitForHUDAndTravel();
            var faction = _factions.Get("Tezctlan");
            var msg = string.Format(Localization.Get("ui.dialog.poisontrial_tezctlan_after_ancom_quest"));
            yield return ProcessShowTerminal(faction.Portrait, "faction."+faction.Id+".name", msg);
        }
    }
}
