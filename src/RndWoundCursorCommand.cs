/*
 * Console command that gives one wound to whatever creature stands on the cell under the mouse
 * cursor. It picks a random slot from that creature's wound slot map and a wound type from a
 * random damage type.
 */
using System.Collections.Generic;
using System.Linq;

namespace MELLAFEN
{
    [ConsoleCommand("rndwound_cursor")]
    public class RndWoundCursorCommand
    {
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly MapRenderer _mapRenderer;

        public static string Help(string command, bool verbose)
        {
            return "Add random wound to a creature under cursor.";
        }

        public string Execute(string[] tokens)
        {
            CellPosition position = _mapRenderer.GetCellUnderCursor();
            var creature = _creatures.GetCreature(position.X, position.Y);
            // An empty cell ends the command with a message before any random draw or wound is
            // made.
            if (creature == null) return "No Creature Found";
            var woundSlot = WoundSystem.GetRandomizedSlot(creature.CreatureData.WoundSlotMap, new List<string>(), false);
            // The draw matches rndwound: the ids are copied into a List so they can be indexed,
            // and Range(0, Count) never returns Count.
            var possibleWoundTypesIds = new List<string>(Data.DamageTypes.Ids);
            var randomDamageType = possibleWoundTypesIds[UnityEngine.Random.Range(0, possibleWoundTypesIds.Count)];
            var woundTypeId = WoundSystem.GetWoundTypeIdByDmgType(randomDamageType);
            WoundSystem.AddWound(woundSlot, woundTypeId, creature);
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
