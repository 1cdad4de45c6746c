/*
 * Shows Ksiomara's first orbit message at Venus when the player's Tezctlan reputation is negative,
 * then passes "ksiomara_orbit_1".
 */
using System.Collections;

namespace MELLAFEN;

[Scenario("SpaceStory", "")]
public class SpacemodeKsiomara_venus_orbit : BaseSpacemodeScenario
{
    public override bool CanStart()
    {
        // All three conditions must hold; a reputation of exactly 0 does not qualify.
        return !_storyTriggers.IsPassed("ksiomara_orbit_1")
               && _travelMetadata.CurrentSpaceObject.Equals("venus") 
               && _factions.Get("Tezctlan").PlayerReputation < 0f;
    }
    
    [Checkpoint(0)]
    private IEnumerator FirstStage()
    {
        yield return WaitForHUDAndTravel();
        yield return ProcessShowTerminal(Data.KsiomaraPortrait, "ui.triggerdialog.ksiomara",
            Localization.Get("ui.dialog.ksiomara_orbit_1"));
        // Passed after the dialog, which makes CanStart return false from then on.
        _storyTriggers.Pass("ksiomara_orbit_1");
    }
}
