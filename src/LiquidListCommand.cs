/*
 * Console command that returns the names of every LiquidType enum member, one per line, as its
 * result text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MELLAFEN
{
    [ConsoleCommand("liquid_list")]
    public class LiquidListCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Lists all liquid type.";
        }

        public string Execute(string[] tokens)
        {
            // Enum.GetNames returns the member names sorted by their underlying values; these are
            // the names that put_liquid_cursor parses.
            var names = Enum.GetNames(typeof(LiquidType));
            var sb = new StringBuilder();
            foreach (var name in names)
            {
                sb.AppendLine(name);
            }

            // The list itself is the return value instead of done!, and AppendLine ends every
            // name, including the last, with a newline.
            return sb.ToString();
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
