/*
 * Space-mode step that reads two win-condition values from the CResistance faction's current
 * strategy. It stamps the AnCom faction's power and shows Jane's message only when the scaled
 * power exceeds the minimum. It always adds the red chip to cargo and blocks the FromSparkToFlame
 * mission.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Prepare_FromSparkToFlame", "")]
    public class FromSparkToFlame_space_prepare : BaseSpacemodeScenario
    {
        [Checkpoint(0)]
        private IEnumerator JaneContact()
        {
            yield return WaitForHUDAndTravel();
            var faction = _factions.Get(FactionIdCodes.CResistance);
            var strategy = Data.FactionStrategies.GetRecord(faction.CurrentStrategy);
            ItemTraitSystem.TryGetValue(strategy.WinConditions, WinConditions.FPowerInitialMin, out float minPower);
            ItemTraitSystem.TryGetValue(strategy.WinConditions, WinConditions.FPowerThreshold, out float threshold);
            var AnComFPower = _factions.Get(FactionIdCodes.AnCom).Power;
            // The stamp records AnCom's power as it is at this moment, before any later change.
            _storyTriggers.AddFactionPowerStamp(FactionIdCodes.AnCom, AnComFPower);
            // The product is compared with the minimum. For example, power 120 and threshold 0.5
            // give 60; with a minimum of 40 the message shows 60.
            var is4 = AnComFPower * threshold;
            if (is4 > minPower)
            {
                var janeContactMessage =
                    string.Format(Localization.Get("ui.dialog.sparktoflame_jane_space_2"), Mathf.RoundToInt(is4));
                yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
                    janeContactMessage);
            }

            // These steps run whether or not the message was shown.
            var redChip = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("quest_redChip");
            MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, redChip);

            Mission mission = _missions.Values.First(m => m.StoryId == "FromSparkToFlame");
            // The mission stays blocked until the before-step clears IsBlocked again.
            mission.IsBlocked = true;
        }
    }
}
