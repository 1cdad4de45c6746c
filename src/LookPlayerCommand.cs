/*
 * Console command that turns every monster in the injected Creatures collection toward the
 * player's cell and takes no arguments.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("look_player")]
    public class LookPlayerCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Forces all monsters to look at player";
        }

        public string Execute(string[] tokens)
        {
            foreach (var monster in _creatures.Monsters)
            {
                // Each monster is given the player's CreatureData.Position as the point to face;
                // with no monsters the loop does nothing, and the command still reports done!.
                monster.ChangeDirection(_creatures.Player.CreatureData.Position);
            }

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
