/*
 * Shows the peaceful station tutorial message through the story trigger system. It first waits for
 * any narrative screen to close and then waits for the message's own screen to close.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("StationVisit", "station")]
    public class PeacefulStationVisit : BaseDungeonScenario
    {
        [Checkpoint(0)]
        private IEnumerator StartScenario()
        {
            while (UI.IsShowing<NarrativeTextScreen>())
                yield return null;

            TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers,
                "tutorial.peaceful_station", null, "ui.triggerdialog.jane");

            // Holds the checkpoint open until the tutorial screen is dismissed.
            while (UI.IsShowing<NarrativeTextScreen>())
                yield return null;
        }
    }
}
