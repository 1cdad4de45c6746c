/*
 * Console command alliance_list: returns the names of all CreatureAlliance enum members, one per
 * line.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MELLAFEN
{
    [ConsoleCommand("alliance_list")]

    public class AllianceListCommand
    {
      
        public static string Help(string command, bool verbose)
        {
            return "Lists all CreatureAlliance types.";
        }

        public string Execute(string[] tokens)
        {
            // Enum.GetNames orders names by their underlying values, and AppendLine puts a newline
            // after each name, the last one included.
            var ids = Enum.GetNames(typeof(CreatureAlliance));
            var stringBuilder = new StringBuilder();
            foreach (var id in ids)
            {
                stringBuilder.AppendLine($"{id}");
            }
             return stringBuilder.ToString();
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
