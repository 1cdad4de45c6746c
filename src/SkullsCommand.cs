/*
 * Console command skulls creates one inventory item for every item record that has a skull record
 * and whose id does not contain _custom. Each item goes either into ship cargo or onto the floor
 * at the player's position, depending on whether a DungeonGameMode instance exists.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace MELLAFEN;

[ConsoleCommand("skulls")]
public class SkullsCommand
{
    [Inject]
    private readonly MagnumCargo _magnumCargo;

    [Inject]
    private readonly SpaceTime _spaceTime;

    /// <summary>
    /// These three services may be injected as null; they are used only in the branch where a
    /// DungeonGameMode instance exists.
    /// </summary>
    [Inject(AllowNull = true)]
    private readonly MapGrid _mapGrid;

    [Inject(AllowNull = true)]
    private readonly Creatures _creatures;

    [Inject(AllowNull = true)]
    private readonly ItemsOnFloor _itemsOnFloor;

    public static string Help(string command, bool verbose)
    {
        return "Spawn all skulls on floor or in ship cargo.";
    }

    public string Execute(string[] tokens)
    {
        foreach (var record in Data.Items.Records)
        {
            // The _custom check runs first and short-circuits, so those records never reach the
            // skull lookup.
            if (!record.Id.Contains("_custom") && (record as CompositeItemRecord).GetRecord<SkullRecord>() != null)
            {
                var item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(record.Id);
                // Without a DungeonGameMode instance the item is added to ship cargo through
                // MagnumCargoSystem at the current SpaceTime.
                if (SingletonMonoBehaviour<DungeonGameMode>.Instance == null)
                {
                    MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, item);                    
                }
                else
                {
                    var player = _creatures.Player;
                    // Every skull lands on the same cell, the player's current position.
                    ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGrid, item, player.CreatureData.Position);
                }
            }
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
