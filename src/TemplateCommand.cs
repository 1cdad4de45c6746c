/*
 * Minimal console command with the member set the other commands share: help text, an Execute that
 * returns a fixed reply, no autocomplete options, and always available and listed.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "cmd_template"
    })]
    public class TemplateCommand
    {
        public static string Help(string command, bool verbose)
        {
            if (verbose)
            {
                return "Says hello to the user.";
            }
            return "Says hello to the user.";
        }

        // Ignores its tokens and always answers "World!".
        public string Execute(string[] tokens)
        {
            return "World!";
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
