/*
 * Runs the control-room stage of the GhoulShip dungeon. ProcessScenario finds the "control_room"
 * trigger and reads once whether the arsenal and fuel triggers are passed. Entering the control
 * room with both done brings a Jane line, Dilthey squads, a hunt order and the "GhoulShip_control"
 * trigger, which stops GhoulShip_global's spawn loop. After all monsters are dead, the raid's win
 * condition is marked as passed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN;

[Scenario("GhoulShip", "stage4")]
public class GhouldShip_stage4 : BaseDungeonScenario
{
    [Save] private bool _controlMessageShowed;
    private const int SPAWN_COUNT = 4;
    /// <summary>
    /// Both flags are read once in ProcessScenario and not read again by this scenario.
    /// </summary>
    private bool isArsenalDestroyed;
    private bool isFuelComplete;
    private TriggerCell _controlRoom;

    protected override IEnumerator ProcessScenario()
    {
        InitializeTriggers();
        foreach (var trigger in _triggers)
        {
            if (trigger.triggerId == "control_room")
            {
                _controlRoom = trigger;
            }
        }

        isArsenalDestroyed = _storyTriggers.IsPassed("GhoulShip_arsenal");
        isFuelComplete = _storyTriggers.IsPassed("GhoulShip_fuel");
        yield return base.ProcessScenario();
    }

    [Checkpoint(0)]
    private IEnumerator EnteringStage()
    {
        // The "objectives missing" warning is shown only when at least one of the two earlier
        // objectives is unfinished.
        if (isArsenalDestroyed && isFuelComplete)
        {
            yield break;
        }

        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
            Localization.Get("ui.dialog.ghoulship_jane_cc_no_objectives"));
    }

    [Checkpoint(1)]
    private IEnumerator WaitingForControlRoom()
    {
        while (true)
        {
            if (_creatures.Player.CreatureData.Health.Dead)
            {
                yield break;
            }

            // Waits while the player is farther from the control-room trigger than that trigger's
            // radius. Only a distance of radius or less continues.
            if (CellPosition.Distance(
                    _creatures.Player.CreatureData.Position, _controlRoom.MapObstacle.pos) > _controlRoom.radius)
            {
                yield return new WaitForEndOfFrame();
                continue;
            }

            // The flags do not change during the stage, so if either objective is unfinished, this
            // loop only ends when the player dies.
            if (isArsenalDestroyed && isFuelComplete)
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
            Localization.Get("ui.dialog.ghoulship_jane_cc_start_defence"));
        SpawnDilthey();
        // Called after SpawnDilthey, so the Dilthey squads just spawned are among the monsters
        // that exist when it runs.
        MakeAllMonstersHunt();
        _storyTriggers.Pass("GhoulShip_control");
    }

    [Checkpoint(2)]
    private IEnumerator WaitForFinishAll()
    {
        while (true)
        {
            // Checked every frame; the fight counts as finished as soon as the alive-monster count
            // is 0.
            if (GetAliveMonstersCount() == 0)
            {
                yield break;
            }

            yield return null;
        }
    }

    [Checkpoint(3)]
    private IEnumerator AfterFight()
    {
        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
            Localization.Get("ui.dialog.ghoulship_jane_cc_cleared"));
        _raidMetadata.WinCondition.WinConditionsPassed = true;
    }

    private void SpawnDilthey()
    {
        var diltheyUnitData = Data.LocationUnitDrop.Get("GhoulShipDilthey");
        var dilthey = _factions.Get("Dilthey");
        var techLevel = Mathf.Max(_missions.Get(_raidMetadata).MinTechLevel, dilthey.CurrentTechLevel);
        // Spawns SPAWN_COUNT (4) groups at the control-room trigger position, each built from one
        // random unit of the Dilthey drop table, and sets every creature to VictimFaction.
        for (int i = 0; i < SPAWN_COUNT; i++)
        {
            var unit = UnitGenerationSystem.GenerateUnit(
                _statistics, _difficulty,
                diltheyUnitData.RandomElement(), dilthey.Id, techLevel, default);
            var monsters = SpawnSystem.SpawnFixedGroup(_perkFactory, _difficulty, _turnController, _debugData, 
                _mapGrid, _creatures,
                _raidMetadata, _controlRoom.MapObstacle.pos,
                unit, 15, 2, 6, 0,
                true, "Scenario script (Dilthey Squad)");
            foreach (var monster in monsters)
            {
                monster.CreatureData.CreatureAlliance = CreatureAlliance.VictimFaction;
            }
        }
    }
}
