/*
 * Runs the Sinkhole visit. ProcessScenario finds the monolith and sets its health to 100000 before
 * the steps run. Jane comments when the player comes within 7 cells and again once the monolith
 * takes damage. At that point the win condition switches to an item-in-inventory check. A final
 * step sends every monster hunting, waits for the win condition, then ends the raid.
 */
using System.Collections;

namespace MELLAFEN;

[Scenario("SinkholePeaceVisit", "stage1")]
public class SinkholePeaceVisit_stage1 : BaseDungeonScenario
{
    private MapObstacle _monolith;
    
    protected override IEnumerator ProcessScenario()
    {
        _monolith = _mapObstacles.Get<Monolith>();
        if (_monolith == null)
        {
            UnityEngine.Debug.LogError("MISSING MONOLITH!!!");
        }
        // 100000 is the health value AttackingMonolith compares against, so the two numbers must
        // stay the same.
        _monolith.ObstacleHealth.Reinitialize(100000);
        return base.ProcessScenario();
    }

    [Checkpoint(0)]
    private IEnumerator JaneDialogue()
    {
        var comment = string.Format(Localization.Get("ui.dialog.jane_sinkhole_after_ladder"));
        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", comment);
    }

    [Checkpoint(1)]
    private IEnumerator WaitForMonolith()
    {
        while (true)
        {
            if (_creatures.Player.CreatureData.Health.Dead)
            {
                yield break;
            }
            
            // Distance of 7 or less triggers Jane's line once; the step then ends.
            if (CellPosition.Distance(_creatures.Player.CreatureData.Position, _monolith.Position) <= 7)
            {
                var comment = Localization.Get("ui.dialog_jane_see_monolith");
                yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", comment);
                yield break;
            }

            yield return null;
        }
    }

    [Checkpoint(2)]
    private IEnumerator AttackingMonolith()
    {
        // Any change away from exactly 100000 ends the wait, so the first hit of any size counts.
        while (_monolith.ObstacleHealth.Health == 100000)
        {
            yield return null;
        }
        var comment = string.Format(Localization.Get("ui.dialog_jane_attacked_monolith"));
        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", comment);
        _raidMetadata.WinCondition.WinCondition = WinCondition.ItemInInventoryById;
        // The win condition now needs the two parameters listed, read by the item-in-inventory
        // check.
        _raidMetadata.WinCondition.WinConditionParameters = new()
        {
            "quest_secret_data", "3"
        };
        // Checks the current inventory right away, so matching items the player already carries
        // count at once.
        _raidMetadata.WinCondition.CheckItemConditions(_creatures.Player.CreatureData.Inventory, _magnumSpaceship);
    }

    [Checkpoint(3)]
    private IEnumerator AttackAlert()
    {
        // Every monster is set to hunt before the wait starts, and the wait continues until the
        // win condition is met.
        MakeAllMonstersHunt();
        while (!_raidMetadata.WinCondition.WinConditionsPassed)
        {
            yield return null;
        }
        var comment = string.Format(Localization.Get("ui.dialog_jane_sinkhole_data_taken"));
        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", comment);
        InvokeFinishRaid();
    }
}
