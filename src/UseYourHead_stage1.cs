/*
 * Waits until the player comes within 5 cells of the fixed cell (43, 35), then passes
 * "eipschwitz_dislocator" and shows Eipschwitz's dialog.
 */
using System.Collections;

namespace MELLAFEN;

[Scenario("UseYourHead", "stage1")]
public class UseYourHead_stage1 : BaseDungeonScenario
{
    [Checkpoint(0)]
    private IEnumerator WaitForElevator()
    {
        while (true)
        {
            if (_creatures.Player.CreatureData.Health.Dead)
            {
                yield break;
            }

            if (CellPosition.Distance(_creatures.Player.CreatureData.Position, new CellPosition(43, 35)) > 5)
            {
                yield return null;
                continue;
            }
            var comment = string.Format(Localization.Get("ui.dialog.eipschwitz_see_dislocator"));
            // The trigger is passed before the dialog starts, so it is recorded even while the
            // dialog is still showing.
            _storyTriggers.Pass("eipschwitz_dislocator");
            yield return ProcessShowTerminal(Data.EipschwitzPortrait, "ui.triggerdialog.eipschwitz", comment);
            break;
        }
    }
}
