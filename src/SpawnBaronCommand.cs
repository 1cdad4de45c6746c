/*
 * Console command spawn_baron spawns a monster of the mob class given as the first argument, on a
 * cell chosen by MapSystem.FindBaronSpawnPos. The monster receives the item whose record id is the
 * second argument. Its tech level limit comes from the current mission's minimum and the victim
 * faction's current tech level. When no position is found it only logs an error, and it still
 * returns done.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("spawn_baron")]
public class SpawnBaronCommand
{
    [Inject]
    private readonly MapGrid _mapGrid;

    [Inject]
    private readonly Creatures _creatures;

    [Inject]
    private readonly ItemsOnFloor _itemsOnFloor;

    [Inject]
    private readonly MapObstacles _mapObstacles;

    [Inject]
    private readonly TurnController _turnController;

    [Inject]
    private readonly Difficulty _difficulty;

    [Inject]
    private readonly Missions _missions;

    [Inject]
    private readonly Factions _factions;

    [Inject]
    private readonly RaidMetadata _raidMetadata;

    [Inject]
    private readonly PerkFactory _perkFactory;

    public static string Help(string command, bool verbose)
    {
        return "Spawn baron. Syntax: spawn_baron <monster_id> <skull_item_id>";
    }

    public string Execute(string[] tokens)
    {
        // The position search uses the map, creatures, floor items and obstacles. Both arguments
        // are read only when a position exists.
        if (MapSystem.FindBaronSpawnPos(_mapGrid, _creatures, _itemsOnFloor, _mapObstacles, out CellPosition spawnPos))
        {
            Mission mission = _missions.Get(_raidMetadata);
            Faction faction = _factions.Get(mission.VictimFactionId);
            // The limit is the larger of the two, so a mission minimum of 2 and a faction level of
            // 4 give 4.
            int num = Mathf.Max(mission.MinTechLevel, faction.CurrentTechLevel);
            string mobClassId = tokens[0];
            Monster monster = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty, _creatures,
                _raidMetadata, _turnController, mobClassId, spawnPos, techLevelLimit: num);
            string recordId = tokens[1];
            BasePickupItem item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(recordId);
            // The item is created through the ItemFactory singleton as an inventory item and added
            // to the freshly spawned monster.
            monster.AddItem(item);
        }
        else
        {
            // A failure goes only to the Unity log, and the console still receives done.
            Debug.LogError("Failed find spawn pos for baron.");
        }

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
