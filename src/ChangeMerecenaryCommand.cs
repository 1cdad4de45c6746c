/*
 * Console command change_mercenary: changes the player's mercenary to the given mob class id while
 * keeping the player's current body type, then adds a new Matrix effect to the player's effects
 * controller.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("change_mercenary")]
    public class ChangeMerecenaryCommand
    {
        [Inject] private Difficulty _difficulty;
        [Inject] private Creatures _creatures;
        [Inject] private PerkFactory _perkFactory;

        public static string Help(string command, bool verbose)
        {
            return "Changes mercenary of a player. Syntax: change_mercenary <mobClassId>";
        }

        public string Execute(string[] tokens)
        {
            var mobClassId = tokens[0];
            // BodyTypeId is read as an argument before ChangeMercenary runs, so the value passed
            // is the body type the player had before the change.
            CreatureSystem.ChangeMercenary(_perkFactory, _difficulty, _creatures.Player, mobClassId, _creatures.Player.CreatureData.BodyTypeId);
            // The effect is added only after the change, with true as the second argument.
            _creatures.Player.CreatureData.EffectsController.Add(new Matrix(), true);
            return "done";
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
