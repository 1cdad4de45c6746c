/*
 * Console command that sets Unity's global time scale from its first token.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "time"
    })]
    public class TimeScaleCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Set time scale.";
        }

        public string Execute(string[] tokens)
        {
            // Time.timeScale scales Time.deltaTime and physics steps: 0 stops scaled time and 2
            // runs it twice as fast. With no token, tokens[0] throws.
            Time.timeScale = ParseHelper.ParseFloat(tokens[0]);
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
