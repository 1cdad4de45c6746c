/*
 * After the HUD and travel wait, shows RealWare's message about the AnCom quest. It then passes
 * CovertOps_contact, which CovertOps_espionage requires before it starts swapping items.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Espionage_CovertOps", "")]
    public class CovertOps_space_espionage : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator EspionageContact()
        {
            yield return WaitForHUDAndTravel();

            var faction = _factions.Get("RealWare");
            var text = string.Format(Localization.Get("ui.dialog.covertops_realware_after_ancom_quest"));

            yield return ProcessShowTerminal(
                faction.Portrait,
                $"faction.{faction.Id}.name",
                text);
            
            _storyTriggers.Pass("CovertOps_contact");
        }
    }
}
