/*
 * Runs the monolith stage of the Ruins. ProcessScenario finds the Monolith obstacle and its
 * component when the method is called, because the base enumerator is returned rather than
 * yielded. The steps show intro dialogs, wait for the monolith's health to reach 0, then break it,
 * save the player's position and facing, and teleport the player away. When the step with
 * checkpoint 3 runs and the shared win flag is set, it puts the player back where they were,
 * spawns the spear item and waits for the win condition.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN;

[Scenario("RuinsOfAncientBramfaturas", "stage3")]
public class RuinsOfABrams_stage3 : BaseDungeonScenario
{
    /// <summary>
    /// Saved before the teleport in HandleMonolithDestruction, and used by SpawnSpearAfterFight to
    /// return the player to the same cell and facing.
    /// </summary>
    [Save] private CellPosition _playerPosBeforeTeleport;
    [Save] private Direction _playerLookDirBeforeTeleport;

    private MapObstacle _monolith;
    private Monolith _monolithComp;

    protected override IEnumerator ProcessScenario()
    {
        _monolith = _mapObstacles.Get<Monolith>();
        if (_monolith == null)
        {
            Debug.LogError("MISSING MONOLITH!!!");
        }
        _monolithComp = _monolith.GetComponent<Monolith>();
        return base.ProcessScenario();
    }
    
    [Checkpoint(0)]
    private IEnumerator StartingDialogues()
    {
        var raid = _missions.Get(_raidMetadata);
        var victim = _factions.Get(raid.VictimFactionId);
        var comment = string.Format(Localization.Get("ui.dialog.ruins3_realware"));
        yield return ProcessShowTerminal(victim.Portrait, $"faction.{victim.Id}.name", comment);
        var janeComment = string.Format(Localization.Get("ui.dialog.ruins3_jane"));
        yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeComment);
    }

    [Checkpoint(1)]
    private IEnumerator CheckMonolithCondition()
    {
        // Sets health to 100000 each time this step starts, so the loop below waits until all of
        // it has been removed.
        _monolith.ObstacleHealth.Reinitialize(100000);
        // Waits for health to equal exactly 0; any other value keeps the loop running.
        while (_monolith.ObstacleHealth.Health != 0)
        {
            if (_creatures.Player.CreatureData.Health.Dead)
            {
                yield break;
            }
            
            yield return null;
        }
    }

    [Checkpoint(2, true)]
    private IEnumerator HandleMonolithDestruction()
    {
        _environmentManager.TransitToMonolithDestroyed();
        var monolithComp = _monolith.GetComponent<Monolith>();
        monolithComp.Broke();
        _gameCamera.Shake(3f, 0.4f);
        yield return new WaitForSeconds(0.5f);
        var comment = string.Format(Localization.Get("ui.dialog.urparp_arise"));
        yield return ProcessShowTerminal(Data.UrparpPortrait, "ui.triggerdialog.urparp", comment);
        // Position and facing are captured before TeleportPlayer moves the player.
        _playerPosBeforeTeleport = _creatures.Player.CreatureData.Position;
        _playerLookDirBeforeTeleport = _creatures.Player.CreatureData.LookDirection;
        // The checkpoint is advanced before TeleportPlayer is called, so the counter already
        // points to the next step when the player leaves.
        IncrementCheckpoint();
        monolithComp.TeleportPlayer();
    }
    
    [Checkpoint(3, true)]
    private IEnumerator SpawnSpearAfterFight()
    {
        // Runs only when the win flag has been set and the spear is not already spawned.
        // RuinsOfABrams_stage4 sets that flag on _raidMetadata after the boss dies. If either
        // condition fails, the step ends without doing anything.
        if (_raidMetadata.WinCondition.WinConditionsPassed && !_monolithComp.SpearSpawned)
        {
            _creatures.Player.CreatureData.LookDirection = _playerLookDirBeforeTeleport;
            // Restores the facing and cell saved before the teleport, then refreshes fog of war
            // and the minimap for the new position.
            CreatureSystem.UpdatePosition(_mapRenderer, _creatures.Player, _playerPosBeforeTeleport);
            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor,
                _mapObstacles, _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities);
            // Clears the flag the boss fight set, so the loop below waits for it to be set again.
            _raidMetadata.WinCondition.WinConditionsPassed = false;
            _monolithComp.SpawnSpear();
            ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGrid, "venus_spear_hmg_1",
                _creatures.Player.CreatureData.Position);
            var comment = string.Format(Localization.Get("ui.dialog.jane_after_urparp_death"));
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", comment);
            while (!_raidMetadata.WinCondition.WinConditionsPassed)
            {
                if (_creatures.Player.CreatureData.Health.Dead)
                {
                    yield break;
                }
                yield return new WaitForEndOfFrame();
            }
            // Switches the win-condition kind only after the flag is set again, then advances the
            // checkpoint.
            _raidMetadata.WinCondition.WinCondition = WinCondition.ItemInInventoryById;
            IncrementCheckpoint();
        }
    }
}
