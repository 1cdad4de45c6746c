/*
 * Runs a background reinforcement loop for the GhoulShip dungeon at every stage. UnitDrops
 * subscribes TurnOnTurnChanged, then polls every five seconds until the "GhoulShip_fuel" story
 * trigger is passed (GhouldShip_stage2 passes it). From then until "GhoulShip_control" is passed
 * (GhouldShip_stage4 passes it), it checks every frame whether enough fire-controller turns have
 * gone by and, if so, spawns friendly pirate squads and hostile Dilthey squads around the player.
 * _ticks is the only state the coroutine and the turn handler share.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN;

[Scenario("GhoulShip", "any")]
public class GhoulShip_global : BaseDungeonScenario
{
    /// <summary>
    /// Counts turns that pass to _fireController. Counting starts at subscription, not when the
    /// fuel trigger is passed, so if 30 ticks pile up before then, the first spawn happens on the
    /// first frame of the second loop.
    /// </summary>
    [Save] private int _ticks;
    private const int SPAWN_COUNT = 2;
    private const int TICKS_PER_SPAWN = 25;
    
    [Checkpoint(0)]
    private IEnumerator UnitDrops()
    {
        _turnController.OnTurnChanged += TurnOnTurnChanged;
        while (!_storyTriggers.IsPassed("GhoulShip_fuel"))
        {
            yield return new WaitForSeconds(5F);
        }

        while(!_storyTriggers.IsPassed("GhoulShip_control"))
        {
            // Only one batch spawns per check, and _ticks is set back to 0 rather than reduced by
            // 25, so with 60 accumulated ticks one batch spawns and the surplus is lost.
            if (_ticks >= TICKS_PER_SPAWN)
            {
                SpawnAllyPirates();
                SpawnDilthey();
                _ticks = 0;
            }
            yield return new WaitForEndOfFrame();
        }
    }
    
    /// <summary>
    /// Only turns handed to _fireController count; turns of every other ITurnable are ignored.
    /// </summary>
    private void TurnOnTurnChanged(ITurnable obj)
    {
        if (obj == _fireController)
        {
            _ticks++;
        }
    }
    
    private void SpawnAllyPirates()
    {
        var pirates = Data.LocationUnitDrop.Get("GhoulShipPirates");
        var faction = _factions.Get("UnchainedBelt");
        // Uses whichever tech level is higher: the mission minimum or the faction's current level;
        // mission minimum 3 with faction level 5 gives 5.
        var techLevel = Mathf.Max(_missions.Get(_raidMetadata).MinTechLevel, faction.CurrentTechLevel);
        // Each pass generates one random unit and spawns one group around the player's current
        // position, so one call makes SPAWN_COUNT (2) groups.
        for (int i = 0; i < SPAWN_COUNT; i++)
        {
            var unit = UnitGenerationSystem.GenerateUnit(
                _statistics, _difficulty,
                pirates.RandomElement(), faction.Id, techLevel, default);
            var monsters = SpawnSystem.SpawnFixedGroup(_perkFactory, _difficulty, _turnController, 
                _debugData, _mapGrid, _creatures, 
                _raidMetadata, _creatures.Player.CreatureData.Position, 
                unit, 15, 3, 5, 0, 
                true, "Scenario script (Ally pirate Squad)");
            // Every spawned creature is set to the player's alliance, so these squads fight on the
            // player's side.
            foreach (var monster in monsters)
            {
                monster.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
            }
        }
    }

    /// <summary>
    /// Same steps as SpawnAllyPirates, but with the Dilthey drop table and faction. Its creatures
    /// are set to VictimFaction.
    /// </summary>
    private void SpawnDilthey()
    {
        var pirates = Data.LocationUnitDrop.Get("GhoulShipDilthey");
        var faction = _factions.Get("Dilthey");
        var techLevel = Mathf.Max(_missions.Get(_raidMetadata).MinTechLevel, faction.CurrentTechLevel);
        for (int i = 0; i < SPAWN_COUNT; i++)
        {
            var unit = UnitGenerationSystem.GenerateUnit(
                _statistics, _difficulty,
                pirates.RandomElement(), faction.Id, techLevel, default);
            var monsters = SpawnSystem.SpawnFixedGroup(_perkFactory, _difficulty, _turnController, 
                _debugData, _mapGrid, _creatures, 
                _raidMetadata, _creatures.Player.CreatureData.Position, 
                unit, 15, 3, 5, 0, 
                true, "Scenario script (Dilthey Squad)");
            foreach (var monster in monsters)
            {
                monster.CreatureData.CreatureAlliance = CreatureAlliance.VictimFaction;
            }
        }
    }
    
    void OnDestroy()
    {
        // Removes the handler that UnitDrops added, so the turn controller keeps no reference to a
        // destroyed scenario.
        _turnController.OnTurnChanged -= TurnOnTurnChanged;
    }
}
