/*
 * Console command show_ai_los toggles the debug mode flag on the injected AI vision calculator
 * each time it runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("show_ai_los")]
public class ShowAiLosCommand
{
    [Inject]
    private readonly AiVisionCalculator _visionCalculator;

    public static string Help(string command, bool verbose)
    {
        return "Shows all reachable cells from spawnpoint.";
    }

    public string Execute(string[] tokens)
    {
        // The flag is flipped rather than set, so running the command twice returns it to its
        // previous state.
        _visionCalculator.IsDebugMode = !_visionCalculator.IsDebugMode;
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
