/*
 * Runs the arsenal stage of the GhoulShip dungeon. ProcessScenario finds the "serverStation"
 * objective first. The steps then show an entry dialog and wait until that server is destroyed (or
 * the player dies). They pass "GhoulShip_arsenal" and, two seconds later, show Jane's
 * confirmation.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN;

[Scenario("GhoulShip", "stage3")]
public class GhouldShip_stage3 : BaseDungeonScenario
{
    private ObjectiveObstacle _server;
    protected override IEnumerator ProcessScenario()
    {
        foreach (var objective in _mapObstacles.Objectives)
        {
            if (objective.ObjectiveId == "serverStation")
            {
                _server = objective;
            }
        }
        yield return base.ProcessScenario();
    }
    
    [Checkpoint(0)]
    private IEnumerator EnteringStage()
    {
        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
            Localization.Get("ui.dialog.ghoulship_jane_arsenal_entering"));
    }
    
    [Checkpoint(1)]
    private IEnumerator WaitingForComputerDestroyed()
    {
        while (!_server.IsDestroyed)
        {
            if (_creatures.Player.CreatureData.Health.Dead)
            {
                yield break;
            }

            yield return new WaitForEndOfFrame();
        }
        // Reached only when the loop ended because the server was destroyed; a dead player leaves
        // through yield break and the trigger stays unpassed. GhouldShip_stage2 and
        // GhouldShip_stage4 read this trigger.
        _storyTriggers.Pass("GhoulShip_arsenal");
    }
    
    [Checkpoint(2)]
    private IEnumerator JaneMessage()
    {
        yield return new WaitForSeconds(2f);
        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
            Localization.Get("ui.dialog.ghoulship_jane_arsenal_destroyed"));
    }
}
