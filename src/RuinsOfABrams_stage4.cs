/*
 * Runs the boss stage of the Ruins. ProcessScenario finds the UrparpAwakened obstacle and turns
 * off its box collider. The steps spawn the "urparp_boss" creature next to the obstacle and turn
 * both it and the player, then save the game and wait until no urparp_boss monster remains. The
 * last step sets the raid's win flag, which RuinsOfABrams_stage3 checks, and teleports the player
 * back.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace MELLAFEN;

[Scenario("RuinsOfAncientBramfaturas", "stage4")]
public class RuinsOfABrams_stage4 : BaseDungeonScenario
{
    private MapObstacle _urparp;
    private UrparpAwakened _urparpComp;

    protected override IEnumerator ProcessScenario()
    {
        _urparp = _mapObstacles.Get<UrparpAwakened>();
        if (_urparp == null)
        {
            Debug.LogError("MISSING URPARP!!!");
        }
        _urparpComp = _urparp.GetComponent<UrparpAwakened>();
        _urparp.BoxCollider.enabled = false;
        return base.ProcessScenario();
    }
    
    [Checkpoint(0)]
    private IEnumerator InitUrparp()
    {
        // Waits one frame before spawning.
        yield return new WaitForEndOfFrame();
        var mission = _missions.Get(_raidMetadata);
        var faction = _factions.Get(mission.VictimFactionId);
        // Uses the higher of the mission minimum and the victim faction's current tech level as
        // the spawn limit.
        var techLevel = Mathf.Max(mission.MinTechLevel, faction.CurrentTechLevel);
        // The boss spawns 3 cells up on Y from the obstacle and faces the cell 2 up on Y from it,
        // one cell back toward the obstacle. For an obstacle at (10, 20) it spawns at (10, 23) and
        // faces (10, 22).
        CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty,
                _creatures, _raidMetadata, _turnController, "urparp_boss",
                new CellPosition(_urparp.pos.X, _urparp.pos.Y + 3),
                techLevelLimit: techLevel, factionId: faction.Id)
            .ChangeDirection(new CellPosition(_urparp.pos.X, _urparp.pos.Y + 2), true, true, true);
        // Turns the player toward the cell one step up on Y from their position.
        _creatures.Player.ChangeDirection(new CellPosition(
            _creatures.Player.CreatureData.Position.X, _creatures.Player.CreatureData.Position.Y + 1), true, true, false);
    }

    [Checkpoint(1)]
    private IEnumerator WaitForUrparpDefeat()
    {
        // Saves once when this step begins, before the wait.
        _saveManager.SaveGame();
        // The fight is over once no monster with mob class "urparp_boss" is left in the creature
        // list.
        while (_creatures.Monsters.Any(monster => monster.CreatureData.MobClassId == "urparp_boss"))
        {
            if (_creatures.Player.CreatureData.Health.Dead)
            {
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    [Checkpoint(2)]
    private IEnumerator HandleUrparpDefeat()
    {
        // Sets WinConditionsPassed before the dialog; RuinsOfABrams_stage3's SpawnSpearAfterFight
        // checks this flag on _raidMetadata.
        _raidMetadata.WinCondition.WinConditionsPassed = true;
        yield return new WaitForSeconds(0.5f);
        yield return ProcessShowTerminal(Data.UrparpPortrait, "ui.triggerdialog.urparp",
            string.Format(Localization.Get("ui.dialog.urparp_death")));
        _urparpComp.TeleportPlayerBack();
    }
}
