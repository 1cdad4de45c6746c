/*
 * Console command show_pop prints the population change history recorded for one station in
 * PopulationDebugData. Each entry becomes one line with the value before and after, the delta and
 * the reason.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("show_pop")]
public class ShowTrackedPopulationCommand
{
    [Inject]
    private readonly PopulationDebugData _populationDebugData;

    public static string Help(string command, bool verbose)
    {
        return "Show tracked station population. Syntax: show_pop <station_id>";
    }

    public string Execute(string[] tokens)
    {
        void Print(string line)
        {
            UI.Get<DevConsole>().PrintText(line);
        }

        string stationId = tokens[0];
        // A station with no tracked entries returns an error string and prints nothing, not even
        // the separators.
        if (!_populationDebugData.TrackedStations.TryGetValue(stationId, out List<PopulationDebugData.PopChangedEntry> value))
        {
            return "Error! Station not found";
        }

        Print("=========================================");
        foreach (var entry in value)
        {
            // The after value is derived rather than stored: Before plus PopulationDelta, so 120
            // and -15 give 105.
            int popAfter = entry.Before + entry.PopulationDelta;
            // GameTime is formatted as day.month.year with the 12-hour hh, so 14:30 shows as
            // 02:30.
            Print($"Population changed on <b>{stationId}</b>, at {entry.GameTime:dd.MM.yyyy hh:mm} was <b>{entry.Before}</b>, now <b>{popAfter}</b>, delta <b>{entry.PopulationDelta}</b>, reason: <b>{entry.Reason}</b>");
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
