/*
 * Plays the space-mode intro for this scenario: after WaitForHUDAndTravel completes, the AnCom
 * faction's greeting is shown and then Jane's message. Each dialogue is awaited, so they appear in
 * sequence.
 */
using JetBrains.Annotations;
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Intro_MenInBlack", "")]
    [UsedImplicitly]
    public class MenInBlack_space : BaseSpacemodeScenario
    {
        [Checkpoint(0, false)]
        private IEnumerator AncomGreeting()
        {
            yield return WaitForHUDAndTravel();

            var ancom = _factions.Get("AnCom");
            string ancomText = Localization.Get("ui.dialog.meninblack_ancom_space");
            yield return ProcessShowTerminal(ancom.Portrait, $"faction.{ancom.Id}.name", ancomText);

            string janeText = Localization.Get("ui.dialog.meninblack_jane_space");
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
        }
    }
}
