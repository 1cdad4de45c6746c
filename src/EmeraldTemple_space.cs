/*
 * Runs as the space-mode intro for EmeraldTemple. After the HUD and travel wait, checkpoint 0
 * shows Tezctlan's contact message with the faction's portrait and localized name key.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Intro_EmeraldTemple", "")]
    public class EmeraldTemple_space : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator ProceedSpaceScenario()
        {
            yield return WaitForHUDAndTravel();

            var faction = _factions.Get("Tezctlan");
            var text = string.Format(Localization.Get("ui.dialog.Intro_EmeraldTemple_Tezctlan_contact"));

            yield return ProcessShowTerminal(
                faction.Portrait,
                $"faction.{faction.Id}.name",
                text);
        }
    }
}
