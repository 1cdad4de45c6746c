/*
 * Space-mode intro: after the HUD and travel wait, Tezctlan shows its localized greeting.
 * StationSystem.CaptureStation is then called with the ids Oddibjord and XiomaraMasks.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Intro_WhatIsMine", "")]
    public class WhatIsMine_space : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator Greeting()
        {
            yield return WaitForHUDAndTravel();
            var faction = _factions.Get("Tezctlan");
            var msg = string.Format(Localization.Get("ui.dialog.whatIsMine_tezctlan_space_greeting"));
            yield return ProcessShowTerminal(faction.Portrait, "faction."+faction.Id+".name", msg);
            StationSystem.CaptureStation(_stations, _spaceTime, _travelMetadata, _factions, "Oddibjord", "XiomaraMasks");
        }
    }
}
