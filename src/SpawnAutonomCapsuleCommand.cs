/*
 * Console command spawn_capsule gives the ship the autonomous capsule department perk. It clears
 * the department's station and cooldown state, then invokes a capsule for the current raid's
 * station id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("spawn_capsule")]
public class SpawnAutonomCapsuleCommand
{
    [Inject]
    private readonly Creatures _creatures;

    [Inject]
    private readonly RaidMetadata _raidMetadata;

    [Inject]
    private readonly MapObstacles _mapObstacles;

    [Inject]
    private readonly ItemsOnFloor _itemsOnFloor;

    [Inject]
    private readonly MagnumProgression _magnumSpaceship;

    [Inject]
    private readonly MapGrid _mapGrid;

    public static string Help(string command, bool verbose)
    {
        return "Spawn autonomous capsule. Syntax: spawn_capsule";
    }

    public string Execute(string[] tokens)
    {
        // Adding the perk comes before GetDepartment, and the department is then fetched from the
        // same MagnumProgression.
        _magnumSpaceship.AddPerk("autonomcapsule_department");
        AutonomousCapsuleDepartment department = _magnumSpaceship.GetDepartment<AutonomousCapsuleDepartment>();
        // Both resets run before InvokeCapsule, so earlier capsule use at stations and any running
        // cooldowns are cleared first.
        department.ResetStationsWithCapsule();
        department.ResetCooldowns();
        department.InvokeCapsule(_mapGrid, _creatures, _itemsOnFloor, _mapObstacles, _raidMetadata.StationId);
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
