/*
 * Once the HUD and travel are ready, shows the Unchained Belt's first-contact dialog with space
 * time set to TutorialPause, then restores the time scale it saved before the dialog.
 */
using System.Collections;

namespace MELLAFEN;

[Scenario("Intro_GhoulShip", "")]
public class GhoulShip_space : BaseSpacemodeScenario
{
    [Checkpoint(0)]
    private IEnumerator TriggerContact()
    {
        yield return WaitForHUDAndTravel();
        var previousScale = _spaceTime.TimeScale;
        _spaceTime.TimeScale = TimeScale.TutorialPause;
        var unchainedBelt = _factions.Get("UnchainedBelt");
        yield return ProcessShowTerminal(unchainedBelt.Portrait, $"faction.{unchainedBelt.Id}.name",
            Localization.Get("ui.dialog.ghoulship_unchainedbelt_contact"));
        _spaceTime.TimeScale = previousScale;
    }
}
