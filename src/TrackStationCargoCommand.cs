/*
 * Console command that snapshots a station's stored cargo as a map from item id to total stack
 * count and keeps it in a static map keyed by station id. Because that map is public and static,
 * the snapshot outlives the command instance and any code can read it.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "track_stcargo"
    })]
    public class TrackStationCargoCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Start tracking specific station cargo. Syntax: track_stcargo <station_id>";
        }

        public string Execute(string[] tokens)
        {
            string text = tokens[0];
            Station station = _stations.Get(text, true);
            // Any earlier snapshot for the same station is dropped, so the Dictionary.Add below
            // cannot throw on a duplicate key.
            if (TrackStationCargo.ContainsKey(text))
            {
                TrackStationCargo.Remove(text);
            }
            Dictionary<string, int> dictionary = new Dictionary<string, int>();
            foreach (BasePickupItem basePickupItem in station.InternalStorage.Items)
            {
                // Items that share an id are summed: stacks of 5 and 3 of the same id give 8.
                if (!dictionary.TryAdd(basePickupItem.Id, basePickupItem.StackCount))
                {
                    dictionary[basePickupItem.Id] += basePickupItem.StackCount;
                }
            }
            TrackStationCargo.Add(text, dictionary);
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
        private readonly Stations _stations;
        public static Dictionary<string, Dictionary<string, int>> TrackStationCargo = new Dictionary<string, Dictionary<string, int>>();
    }
}
