/*
 * At checkpoint 0 of a CovertOps stage3 location, shows AnCom's terminal message about the living
 * stage, using the faction's portrait and localized name key.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("CovertOps", "stage3")]
    public class CovertOps_stage3 : BaseDungeonScenario
    {
        [Checkpoint(0)]
        private IEnumerator EnteringState()
        {
            var faction = _factions.Get("AnCom");

            yield return ProcessShowTerminal(
                faction.Portrait,
                $"faction.{faction.Id}.name",
                Localization.Get("ui.dialog.covertops_ancom_entering_living_stage"));
        }
    }
}
