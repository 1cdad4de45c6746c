/*
 * Space-mode outro for Manifesto: after the HUD and travel wait, it shows a CResistance terminal
 * message titled with the faction's localized name key, then passes the "CRes_news" story trigger.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Outro_Manifesto", "")]
    public class Manifesto_space_after : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator ManifestoAftermath()
        {
            yield return WaitForHUDAndTravel();

            var faction = _factions.Get("CResistance");
            yield return ProcessShowTerminal(
                faction.Portrait, 
                $"faction.{faction.Id}.name", 
                Localization.Get("ui.dialog.manifesto_cres_contact_after_completed"));

            // Passed only after the message closes.
            _storyTriggers.Pass("CRes_news");
        }
    }
}
