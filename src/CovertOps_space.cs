/*
 * Runs as the space-mode intro for CovertOps. After the HUD and travel wait, it pauses space time,
 * shows RealWare's terminal message, adds a use-restricted quest_emiBurner to cargo and then
 * restores the earlier time scale.
 */
using System.Collections;

namespace MELLAFEN
{
    [Scenario("Intro_CovertOps", "")]
    public class CovertOps_space : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator TriggerContact()
        {
            yield return WaitForHUDAndTravel();

            // The current scale is kept so that the exact prior value comes back after the dialog,
            // whatever it was.
            var currentTimeScale = _spaceTime.TimeScale;
            _spaceTime.TimeScale = TimeScale.TutorialPause;
            
            var faction = _factions.Get("RealWare");

            yield return ProcessShowTerminal(
                faction.Portrait,
                $"faction.{faction.Id}.name",
                Localization.Get("ui.dialog.covertops_realware_after_espionage"));
            
            var item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("quest_emiBurner");
            MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, item);
            item.IsUseRestricted = true;
            _spaceTime.TimeScale = currentTimeScale;
        }
    }
}
