/*
 * Runs the fuel-room stage of the GhoulShip dungeon. ProcessScenario finds the "fuel_room"
 * trigger, reapplies the saved elevator lock, and reads once whether the arsenal is already
 * destroyed; the base then runs the checkpoint steps. The player must reach the fuel room after
 * the arsenal is gone. That brings in allied pirates, a wait of a few fire-controller turns,
 * faction dialogs, and a defence in which Dilthey waves spawn on a tick schedule while the
 * elevators stay locked. The last step unlocks the elevators and passes "GhoulShip_fuel". That
 * trigger is what GhoulShip_global waits for.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN;

[Scenario("GhoulShip", "stage2")]
public class GhouldShip_stage2 : BaseDungeonScenario
{
    /// <summary>
    /// Set after the "destroy the arsenal first" warning has been shown, so the warning appears
    /// only once.
    /// </summary>
    [Save] private bool _arsenalMessageShowed;
    [Save] private bool _elevatorBlocked;
    /// <summary>
    /// Number of Dilthey waves spawned so far. DefenseLoop uses it both to schedule the next wave
    /// and to decide when the defence is over.
    /// </summary>
    [Save] private int _waveCounter = 0;
    /// <summary>
    /// Incremented by TurnOnTurnChanged while that handler is subscribed, which happens in
    /// WaitingForDefence and DefenseLoop.
    /// </summary>
    [Save] private int _ticks = 0;
    private const int TICKS_DELAY = 5;
    private const int SPAWN_COUNT = 4;
    private const int MAX_WAVES = 4;
    /// <summary>
    /// Set in ProcessScenario from the triggers list; if several triggers have the id "fuel_room",
    /// the last one wins. Spawns and the room lookup use its obstacle position.
    /// </summary>
    private TriggerCell _fuelRoom;
    /// <summary>
    /// Read once from the story triggers before the steps run, and not updated afterwards during
    /// this scenario.
    /// </summary>
    private bool _isArsenalDestroyed;
    private List<MapCell> _roomCells = new List<MapCell>();

    protected override IEnumerator ProcessScenario()
    {
        InitializeTriggers();
        // Reapplies the lock state saved in _elevatorBlocked, so a load in the middle of the
        // defence keeps the elevators locked.
        ToggleElevatorsBlock(_elevatorBlocked);
        foreach (var trigger in _triggers)
        {
            if (trigger.triggerId == "fuel_room")
            {
                _fuelRoom = trigger;
            }
        }

        _isArsenalDestroyed = _storyTriggers.IsPassed("GhoulShip_arsenal");
        yield return base.ProcessScenario();
    }

    [Checkpoint(0)]
    private IEnumerator EnteringStage()
    {
        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
            Localization.Get("ui.dialog.ghoulship_jane_machine_entering"));
    }

    [Checkpoint(1)]
    private IEnumerator FuelRoom()
    {
        _roomCells.Clear();
        // Fills _roomCells with the walkable cells of the room that contains the fuel-room
        // trigger; the list is cleared first so cells from an earlier run do not pile up.
        MapSystem.GetRoomWalkableCells(_mapGrid, _mapObstacles, _fuelRoom.MapObstacle.pos, _roomCells);
        while (true)
        {
            if (_creatures.Player.CreatureData.Health.Dead)
            {
                yield break;
            }

            // The player counts as inside only if their cell matches one of the room cells
            // exactly. Otherwise the step just waits for the next frame.
            if (!_roomCells.Any(cell => cell.Position.Equals(_creatures.Player.CreatureData.Position)))
            {
                yield return new WaitForEndOfFrame();
                continue;
            }

            // With the arsenal already destroyed, entering the room ends the loop and moves on to
            // the dialogs and the ally spawn below.
            if (_isArsenalDestroyed)
            {
                break;
            }

            if (!_arsenalMessageShowed)
            {
                yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
                    Localization.Get("ui.dialog.ghoulship_jane_fuel_room_before_arsenal"));
                _arsenalMessageShowed = true;
            }

            yield return new WaitForEndOfFrame();
        }

        var unchainedBelt = _factions.Get("UnchainedBelt");
        yield return ProcessShowTerminal(unchainedBelt.Portrait, $"faction.{unchainedBelt.Id}.name",
            Localization.Get("ui.dialog.ghoulship_unchainedbelt_fuel_room"));
        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
            Localization.Get("ui.dialog.ghoulship_jane_fuel_room"));
        // MakeAllMonstersHunt runs before SpawnAllyPirates, so the allies spawned next are not
        // among the monsters that exist when it is called.
        MakeAllMonstersHunt();
        SpawnAllyPirates();
    }

    [Checkpoint(2)]
    private IEnumerator WaitingForDefence()
    {
        _turnController.OnTurnChanged += TurnOnTurnChanged;
        // Ticks are counted from zero here. The loop ends only once at least TICKS_DELAY (5)
        // fire-controller turns have passed and TurnSystem reports that the player's turn can be
        // processed.
        _ticks = 0;
        while (_ticks < TICKS_DELAY || !TurnSystem.CanProcessPlayerTurn(_turnController, _turnMetadata, _creatures))
        {
            yield return new WaitForEndOfFrame();
        }

        // Unsubscribes here because DefenseLoop subscribes again, and a second subscription would
        // count each turn twice.
        _turnController.OnTurnChanged -= TurnOnTurnChanged;
    }

    [Checkpoint(3)]
    private IEnumerator DialoguesBeforeDefence()
    {
        var coreWard = _factions.Get("CoreWard");
        yield return ProcessShowTerminal(coreWard.Portrait, $"faction.{coreWard.Id}.name",
            Localization.Get("ui.dialog.ghoulship_coreward_dilthey_arrived"));
        var dilthey = _factions.Get("Dilthey");
        yield return ProcessShowTerminal(dilthey.Portrait, $"faction.{dilthey.Id}.name",
            Localization.Get("ui.dialog.ghoulship_dilthey_dilthey_arrived"));
        var unchainedBelt = _factions.Get("UnchainedBelt");
        yield return ProcessShowTerminal(unchainedBelt.Portrait, $"faction.{unchainedBelt.Id}.name",
            Localization.Get("ui.dialog.ghoulship_unchainedbelt_dilthey_arrived"));
    }

    [Checkpoint(4)]
    private IEnumerator DefenseLoop()
    {
        _turnController.OnTurnChanged += TurnOnTurnChanged;
        // The lock is stored in the saved flag before it is applied, so ProcessScenario can
        // restore it after a load.
        _elevatorBlocked = true;
        ToggleElevatorsBlock(_elevatorBlocked);
        // _ticks restarts at 0 here but _waveCounter does not. If this step is entered with
        // _waveCounter already at 3, the next wave waits 24 ticks counted from this point.
        _ticks = 0;
        while (true)
        {
            if (_creatures.Player.CreatureData.Health.Dead)
            {
                yield break;
            }

            // A wave spawns once _ticks reaches 8 × _waveCounter: wave 0 at tick 0 (at once), then
            // at 8, 16, 24 and 32. Since the limit check is <= MAX_WAVES, that makes five waves in
            // total.
            if (_waveCounter <= MAX_WAVES && _ticks >= 8 * _waveCounter)
            {
                SpawnDilthey();
                _waveCounter++;
            }

            // The defence ends only after _waveCounter has passed MAX_WAVES and no monster is left
            // alive. If the player dies first, the step exits early instead.
            if (_waveCounter > MAX_WAVES && GetAliveMonstersCount() == 0)
            {
                yield break;
            }

            yield return null;
        }
    }

    [Checkpoint(5)]
    private IEnumerator FuelComplete()
    {
        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", 
            Localization.Get("ui.dialog.ghoulship_jane_fuel_is_complete"));
        _elevatorBlocked = false;
        ToggleElevatorsBlock(_elevatorBlocked);
        // Passing this trigger starts the reinforcement loop in GhoulShip_global.
        _storyTriggers.Pass("GhoulShip_fuel");
    }
    
    /// <summary>
    /// Spawns SPAWN_COUNT (4) friendly groups at the fuel-room trigger position rather than next to
    /// the player, and puts every creature in the player's alliance.
    /// </summary>
    private void SpawnAllyPirates()
    {
        var pirates = Data.LocationUnitDrop.Get("GhoulShipPirates");
        var faction = _factions.Get("UnchainedBelt");
        var techLevel = Mathf.Max(_missions.Get(_raidMetadata).MinTechLevel, faction.CurrentTechLevel);
        for (int i = 0; i < SPAWN_COUNT; i++)
        {
            var unit = UnitGenerationSystem.GenerateUnit(
                _statistics, _difficulty,
                pirates.RandomElement(), faction.Id, techLevel, default);
            var monsters = SpawnSystem.SpawnFixedGroup(_perkFactory, _difficulty, _turnController, 
                _debugData, _mapGrid, _creatures, 
                _raidMetadata, _fuelRoom.MapObstacle.pos, 
                unit, 1, 2, 5, 15, 
                true, "Scenario script (Ally pirates Squad)");
            foreach (var monster in monsters)
            {
                monster.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
            }
        }
    }

    /// <summary>
    /// Spawns a single group per call; DefenseLoop calls it once per wave.
    /// </summary>
    private void SpawnDilthey()
    {
        var pirates = Data.LocationUnitDrop.Get("GhoulShipDilthey");
        var faction = _factions.Get("Dilthey");
        var techLevel = Mathf.Max(_missions.Get(_raidMetadata).MinTechLevel, faction.CurrentTechLevel);
        
        var unit = UnitGenerationSystem.GenerateUnit(
            _statistics, _difficulty,
            pirates.RandomElement(), faction.Id, techLevel, default);
        var monsters = SpawnSystem.SpawnFixedGroup(_perkFactory, _difficulty, _turnController, 
            _debugData, _mapGrid, _creatures, 
            _raidMetadata, _fuelRoom.MapObstacle.pos, 
            unit, 18, 2, 6, 0, 
            true, "Scenario script (Dilthey Squad)");
        foreach (var monster in monsters)
        {
            // Creatures that are already allied with the player keep their alliance and behaviour.
            // Only the others become VictimFaction and hunt endlessly.
            if (monster.IsAlly(_creatures.Player))
            {
                continue;
            }
            monster.CreatureData.CreatureAlliance = CreatureAlliance.VictimFaction;
            monster.Behaviour.SetEndlessHunt(true);
        }
    }
    
    private void TurnOnTurnChanged(ITurnable obj)
    {
        if (obj == _fireController)
        {
            _ticks++;
        }
    }
    
    /// <summary>
    /// DefenseLoop never unsubscribes, so this is where its handler is removed.
    /// </summary>
    void OnDestroy()
    {
        _turnController.OnTurnChanged -= TurnOnTurnChanged;
    }
}
