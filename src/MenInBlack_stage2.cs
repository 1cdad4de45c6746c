/*
 * Shows a one-time defense-system alert at stage entry, using the terminal obstacle's portrait.
 * _isPlayerStartedStage is marked [Save] and is set only after the dialogue completes, so later
 * entries skip the alert.
 */
using JetBrains.Annotations;

namespace MELLAFEN
{
    [Scenario("MenInBlack", "stage2")]
    [UsedImplicitly]
    public class MenInBlack_stage2 : BaseDungeonScenario
    {
        [Save]
        private bool _isPlayerStartedStage;

        [Checkpoint(0, false)]
        private System.Collections.IEnumerator EnteringStage()
        {
            if (_isPlayerStartedStage)
            {
                yield break;
            }

            string janeText = Localization.Get("ui.dialog.meninblack_stage2_alert");
            var terminalPortrait = Data.Portraits.GetRecord("obstacle_terminal").ContentDescriptor as PortraitDescriptor;
            yield return ProcessShowTerminal(terminalPortrait, "ui.dialog.meninblack_triggerdialog_defense_system", janeText);
            _isPlayerStartedStage = true;
        }
    }
}
