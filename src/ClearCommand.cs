/*
 * Console command clear, also registered as cls, that empties the dev console output and returns
 * an empty string.
 */
using System;
using System.Collections.Generic;


namespace MELLAFEN
{
    [ConsoleCommand("clear", "cls")]
    public class ClearCommand
    {
        public static string Help(string command, bool verbose)
        {
            // The verbose form begins with the command name and puts the description on a new
            // indented line.
            if (verbose)
            {
                return $"{command}{Environment.NewLine}    Clears the output of the console.";
            }

            return "Clears the output of the console.";
        }

        public string Execute(string[] tokens)
        {
            UI.Get<DevConsole>().ClearConsole();
            return "";
        }

        public static List<string> FetchAutocompleteOptions(string command, string[] tokens)
        {
            return null;
        }
    }
}
