/*
 * Console command that gives the player one wound in a random slot. The wound type comes from a
 * damage type chosen at random from Data.DamageTypes.Ids.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("rndwound")]
    public class RndWoundCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Add random wound to player.";
        }

        public string Execute(string[] tokens)
        {
            var player = _creatures.Player;
            var woundSlot = WoundSystem.GetRandomizedSlot(player.CreatureData.WoundSlotMap, new List<string>(), false);
            var possibleWoundTypesIds = new List<string>(Data.DamageTypes.Ids);
            // Random.Range with integer bounds excludes the upper bound, so the index runs from 0
            // to Count-1; with 4 damage types it yields 0, 1, 2 or 3, each equally likely.
            var randomDamageType = possibleWoundTypesIds[UnityEngine.Random.Range(0, possibleWoundTypesIds.Count)];
            var woundTypeId = WoundSystem.GetWoundTypeIdByDmgType(randomDamageType);
            // No category is passed here, unlike wound_minor, which passes WoundCategory.Minor.
            WoundSystem.AddWound(woundSlot, woundTypeId, player);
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
