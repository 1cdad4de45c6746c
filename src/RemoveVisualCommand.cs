/*
 * Console command that removes one visual state, named by the first argument, from the player's 3D
 * view.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("remvisual")]
    public class RemoveVisualCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Remove player visual state.";
        }

        public string Execute(string[] tokens)
        {
            // The name must match a CreatureVisualState member exactly, because Enum.Parse is
            // called without ignoreCase; an unknown name or a missing argument throws before the
            // view is touched.
            var t = System.Enum.Parse<CreatureVisualState>(tokens[0]);
            _creatures.Player.Creature3dView.RemoveVisualState(t);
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
