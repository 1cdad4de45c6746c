/*
 * Space-mode intro for Manifesto: after the HUD and travel wait, it switches space time to the
 * tutorial pause and shows a CResistance terminal message. When the message closes, it restores
 * the time scale that was active before.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Intro_Manifesto", "")]
    public class Manifesto_space_before : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator ManifestoContact()
        {
            yield return WaitForHUDAndTravel();

            var prevTimeScale = _spaceTime.TimeScale;
            _spaceTime.TimeScale = TimeScale.TutorialPause;
            
            var faction = _factions.Get("CResistance");
            yield return ProcessShowTerminal(
                faction.Portrait, 
                $"faction.{faction.Id}.name", 
                Localization.Get("ui.dialog.manifesto_agent_contact_trigger"));

            _spaceTime.TimeScale = prevTimeScale;
        }
    }
}
