/*
 * Console command that prints each active mod from the injected UserMods collection to the
 * developer console, numbered from 1 in the collection's enumeration order, with its unique name
 * and content path.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("listmod")]
    public class ListUsedModsCommand
    {
        [Inject] private readonly UserMods _userMods;

        public static string Help(string command, bool verbose)
        {
            return "List all mods currently active.";
        }

        public string Execute(string[] tokens)
        {
            void Print(string line)
            {
                UI.Get<DevConsole>().PrintText(line);
            }

            // The counter starts at 1, so the first mod prints as #1. With no mods nothing is
            // printed, and the command still returns done!.
            var idx = 1;
            foreach (var mod in _userMods.Values)
            {
                Print($"#{idx} {mod.UniqueModName} contentPath {mod.ContentPath}");
                idx++;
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
