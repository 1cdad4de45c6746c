/*
 * Console command wounds_all: for each wound slot of the player and each damage type in
 * Data.DamageTypes, maps the damage type to a wound type id and adds that wound to the player's
 * slot of the matching slot type.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("wounds_all")]
    public class AllWoundsCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Add all existing type of wounds to player. Syntax: wounds_all";
        }

        public string Execute(string[] tokens)
        {
            var player = _creatures.Player;
            foreach (var woundSlot in player.CreatureData.WoundSlotMap)
            {
                // The slot record is found from the map key, and its SlotType is used to fetch the
                // slot from WoundSlotMap; with S slots and D damage types AddWound runs S × D
                // times, e.g. 6 slots and 4 types give 24 calls.
                var slotData = Data.WoundSlots.GetRecord(woundSlot.Key);
                foreach (var dmgType in Data.DamageTypes.Records)
                {
                    var typeId = WoundSystem.GetWoundTypeIdByDmgType(dmgType.Id);

                    WoundSystem.AddWound(
                        WoundSystem.GetWoundSlotBySlotType(_creatures.Player.CreatureData.WoundSlotMap,slotData.SlotType), 
                        typeId, player);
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
}
