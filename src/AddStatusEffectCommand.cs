/*
 * Console command statuseffect: applies a status effect by id to the player's effects controller
 * at a level kept within 1 to 100.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("statuseffect")]
    public class AddStatusEffectCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Adds status effect to player. Syntax: statuseffect <status_effect_id> <level>. Where level is 1-100";
        }

        public string Execute(string[] tokens)
        {
            var id = tokens[0];
            // Mathf.Clamp bounds the parsed level, so 0 becomes 1 and 250 becomes 100 before it
            // reaches ApplyStatusEffect.
            var level = Mathf.Clamp(ParseHelper.ParseInt(tokens[1]), 1, 100);

            StatusEffectsSystem.ApplyStatusEffect(id, _creatures.Player.CreatureData.EffectsController, level);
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
