/*
 * Console command spawn_projectile fires a projectile of the record named by the first argument
 * from the player's muzzle. Its target is ten steps from the cursor cell along the player's look
 * direction. The command registers a ballistic projectile entity through FirearmSystem, then
 * spawns the matching bullet view bound to that entity id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("spawn_projectile")]
public class SpawnProjectileCommand
{
    [Inject]
    private readonly Creatures _creatures;

    [Inject]
    private readonly MapGrid _mapGrid;

    [Inject]
    private readonly MapRenderer _mapRenderer;

    [Inject]
    private readonly Entities _entities;

    public static string Help(string command, bool verbose)
    {
        return "Spawn projectile from player in player's look direction. Syntax: spawn_projectile <projectile_id>";
    }

    public string Execute(string[] tokens)
    {
        // This token holds the projectile record id used for both lookups below.
        string startingPosition = tokens[0];
        Player player = _creatures.Player;
        Transform muzzleRoot = player.Creature3dView.GetMuzzleRoot();
        ProjectileDescriptor bullet = Data.Projectiles.GetRecord(startingPosition).ContentDescriptor as ProjectileDescriptor;
        ProjectileRecord record = Data.Projectiles.GetRecord(startingPosition);
        ProjectileView projectileView = bullet.Bullet;
        CellPosition cellUnderCursor = _mapRenderer.GetCellUnderCursor();
        // The target starts at the cursor cell, not the player's cell, and is moved ten times by
        // ChangePositionByDir along the look direction.
        for (int i = 0; i < 10; i++)
        {
            cellUnderCursor = cellUnderCursor.ChangePositionByDir(player.CreatureData.LookDirection);
        }

        // The returned entity id links the simulated projectile to the bullet view spawned next.
        int entityId = FirearmSystem.SpawnBallisticProjectile(_entities, _mapGrid, player.CreatureData, muzzleRoot.position, cellUnderCursor, 0f,
            record.Speed);
        // This call has to follow the entity spawn because it takes that entity's id.
        SingletonMonoBehaviour<BulletFactory>.Instance.SpawnBullet(muzzleRoot.position, player.CreatureData.Position, projectileView, entityId);

        return "done!";
    }

    public static List<string> FetchAutocompleteOptions(string command, string[] tokens)
    {
        return null;
    }

    public static bool IsAvailable()
    {
        return true;
    }

    public static bool ShowInHelpAndAutocomplete()
    {
        return true;
    }
}
