/*
 * Console command that registers a station id in the debug data's tracked-stations collection,
 * paired with a new, empty list of PopChangedEntry values.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "track_pop"
    })]
    public class TrackPopulationCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Start tracking specific station population. Syntax: track_pop <station_id>";
        }

        public string Execute(string[] tokens)
        {
            string text = tokens[0];
            // Removing the id first means that tracking a station again replaces its old list with
            // a fresh empty one.
            this._populationDebugData.TrackedStations.Remove(text);
            this._populationDebugData.TrackedStations.Add(text, new List<PopulationDebugData.PopChangedEntry>());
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
        private readonly PopulationDebugData _populationDebugData;
    }
}
