/*
 * Console command show_stcargo compares a station's current storage with the cargo snapshot held
 * in TrackStationCargoCommand.TrackStationCargo. It prints the change per item id. Current stacks
 * are summed per id and copied into a result table, and then the snapshot counts are subtracted
 * from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("show_stcargo")]
public class ShowTrackedStationCargoCommand
{
    [Inject]
    private readonly Stations _stations;

    public static string Help(string command, bool verbose)
    {
        return "Show tracked station cargo. Syntax: show_stcargo <station_id>";
    }

    public string Execute(string[] tokens)
    {
        void Print(string line)
        {
            UI.Get<DevConsole>().PrintText(line);
        }

        string stationId = tokens[0];
        Station station = _stations.Get(stationId);
        // Only stations present in the snapshot table are reported; any other id returns an error
        // string.
        if (!TrackStationCargoCommand.TrackStationCargo.ContainsKey(stationId))
        {
            return "Error. Station not found";
        }

        var cargoBefore = TrackStationCargoCommand.TrackStationCargo[stationId];
        Dictionary<string, int> cargoAfter = new Dictionary<string, int>();
        // Several stacks of one item id are summed, so stacks of 5 and 3 give 8.
        foreach (var item in station.InternalStorage.Items)
        {
            if (!cargoAfter.TryAdd(item.Id, item.StackCount))
            {
                cargoAfter[item.Id] += item.StackCount;
            }
        }

        // The result starts as a copy of the current totals.
        Dictionary<string, int> result = new Dictionary<string, int>();
        foreach (var item in cargoAfter)
        {
            result.Add(item.Key, item.Value);
        }

        // Items found only in the snapshot get a negative count. Items in both get current minus
        // snapshot, so 8 now and 10 before gives -2, and items present only now keep their full
        // count.
        foreach (var item in cargoBefore)
        {
            if (!result.ContainsKey(item.Key))
            {
                result.Add(item.Key, -item.Value);
            }
            else
            {
                var v = result[item.Key] - item.Value;
                result[item.Key] = v;
            }
        }


        Print("=========================================");
        foreach (var item in result)
        {
            Print(item.Key + ": " + FormatHelper.AddPlusPrefix(item.Value));
        }

        Print("=========================================");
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
