/*
 * Console command that adds a wound of Normal category to the player. The wound type comes from a
 * damage type id, and the slot is chosen from the player's wound slot map by a slot type name.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "wound"
    })]
    public class WoundCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Add wound to player. Syntax: wound <dmg_type> <woundslotype>";
        }

        public string Execute(string[] tokens)
        {
            Player player = this._creatures.Player;
            string dmgTypeId = tokens[0];
            string text = tokens[1];
            // tokens[0] picks the wound type through its damage type and tokens[1] picks the slot.
            // Both are required, since indexing a missing token throws.
            string woundTypeIdByDmgType = WoundSystem.GetWoundTypeIdByDmgType(dmgTypeId);
            WoundSystem.AddWound(WoundSystem.GetWoundSlotBySlotType(this._creatures.Player.CreatureData.WoundSlotMap, text), woundTypeIdByDmgType, player, WoundCategory.Normal, default(WoundBonus));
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

        [Inject(false)]
        private readonly Creatures _creatures;
    }
}
