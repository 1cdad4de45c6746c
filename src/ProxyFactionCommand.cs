/*
 * Console command that has the ProxyCorpDepartment of the injected progression capture the faction
 * named by the first argument.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("proxy")]
    public class ProxyFactionCommand
    {
        [Inject] private readonly MagnumProgression _magnumProg;

        public static string Help(string command, bool verbose)
        {
            return "Sets faction as proxy faction. Syntax: proxy <faction_id>";
        }

        public string Execute(string[] tokens)
        {
            // The department is fetched before tokens[0] is read, and the id goes to
            // CaptureFaction exactly as typed. With no argument, the index throws and
            // CaptureFaction is not called.
            _magnumProg.GetDepartment<ProxyCorpDepartment>().CaptureFaction(tokens[0]);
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
