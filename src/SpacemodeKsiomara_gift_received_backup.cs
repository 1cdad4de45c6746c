/*
 * Starts the "Xiomara_GiftActivated" scenario, SpacemodeKsiomara_gift_received, whenever the gift
 * is activated but "ksiomara_orbit_3" is not yet passed.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN;

[Scenario("SpaceStory", "")]
public class SpacemodeKsiomara_gift_received_backup : BaseSpacemodeScenario
{
    public override bool CanStart()
    {
        // Once the gift scenario has passed "ksiomara_orbit_3", this returns false and the backup
        // no longer starts.
        return !_storyTriggers.IsPassed("ksiomara_orbit_3") && _storyTriggers.IsPassed("ksiomara_gift_activated");
    }
    
    [Checkpoint(0)]
    private IEnumerator BackupTrigger()
    {
        yield return new WaitForEndOfFrame();
        SpaceGameMode.Instance.RunScenarioByStoryId("Xiomara_GiftActivated");
    }
}
