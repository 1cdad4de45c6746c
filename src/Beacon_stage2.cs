/*
 * Stage 2 of Beacon shows one Jane terminal greeting, then sets the raid's custom stage to
 * "KillColnodes"; Beacon stage 3 later clears that value to an empty string.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Beacon", "stage2")]
    public class Beacon_stage2 : BaseDungeonScenario
    {
        [Checkpoint(0)]
        public IEnumerator Greeting()
        {
            var phrase = Localization.Get("ui.dialog.beacon_jane_stage2_start");
            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane", 
                phrase);

            // Runs only after the greeting dialog closes.
            _raidMetadata.CustomStage = "KillColnodes";
        }
    }
}
