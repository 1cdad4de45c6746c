/*
 * Console command that sets a faction's current tech level from two tokens, a faction id and an
 * integer level, and reports fixed help and availability values.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "techlevel"
    })]
    public class TechLevelCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Change faction tech level. Syntax: techlevel <faction_id> <techlevel_value>";
        }

        public string Execute(string[] tokens)
        {
            // tokens[0] is the faction id and tokens[1] the level; with fewer than two tokens the
            // indexing throws before any state changes.
            string id = tokens[0];
            int level = ParseHelper.ParseInt(tokens[1]);
            _factions.Get(id, true).CurrentTechLevel = level;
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

        [Inject(false)]
        private readonly Factions _factions;
    }
}
