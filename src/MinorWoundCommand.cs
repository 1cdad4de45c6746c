/*
 * Console command that gives the player a minor wound. The damage type argument is mapped to a
 * wound type, the slot argument is resolved in the player's wound slot map, and
 * WoundSystem.AddWound applies the wound with WoundCategory.Minor.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("wound_minor")]
    public class MinorWoundCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Add minor wound to player. Syntax: wound_minor <dmg_type> <woundslotype>";
        }

        public string Execute(string[] tokens)
        {
            var player = _creatures.Player;
            // Both arguments are required: tokens[0] is the damage type id and tokens[1] is the
            // slot type, and both are read before any change is made.
            var damageTypeId = tokens[0];
            var woundSlot = tokens[1];
            var woundTypeId = WoundSystem.GetWoundTypeIdByDmgType(damageTypeId);
            WoundSystem.AddWound(WoundSystem.GetWoundSlotBySlotType(_creatures.Player.CreatureData.WoundSlotMap, woundSlot),
                woundTypeId, player, WoundCategory.Minor);
            return "done!";
        }

        // ReSharper disable once UnusedParameter.Global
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
