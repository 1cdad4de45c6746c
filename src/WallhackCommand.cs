/*
 * Console command that toggles a static debug flag on Monster, so each call switches the
 * always-show-monsters state on or off.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "wallhack"
    })]
    public class WallhackCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Show monsters even if they in fog of war.";
        }

        public string Execute(string[] tokens)
        {
            // Because the flag is static, it is shared by all monsters and outlives this command;
            // a second wallhack call restores the previous value.
            Monster.DebugShowAlwaysMonsters = !Monster.DebugShowAlwaysMonsters;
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
