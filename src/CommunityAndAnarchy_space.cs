/*
 * Plays the space-mode intro for this scenario: after WaitForHUDAndTravel completes, it shows the
 * AnCom faction's terminal message and then Jane's reply. Each ProcessShowTerminal call is
 * awaited, so Jane's line appears only after the first dialogue has finished.
 */
using JetBrains.Annotations;
using MELLAFEN;
using System.Collections;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Scenario("Intro_CommunityAndAnarchy", "")]
    [UsedImplicitly]
    public class CommunityAndAnarchy_space : BaseSpacemodeScenario
    {
        [Checkpoint(0, false)]
        private IEnumerator AncomContact()
        {
            yield return WaitForHUDAndTravel();

            var ancom = _factions.Get("AnCom");
            string ancomText = Localization.Get("ui.dialog.ancom_after_ancom_quest");
            yield return ProcessShowTerminal(ancom.Portrait, $"faction.{ancom.Id}.name", ancomText);

            string janeText = Localization.Get("ui.dialog.jane_after_ancom_hire");
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
        }
    }
}
