/*
 * Console command save_turn_logger asks the injected TurnDebugLogger to write its collected turn
 * logs to a file. It then reports completion, and its static members keep it listed in help and
 * autocomplete.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("save_turn_logger")]
public class SaveTurnLoggerCommand
{
    [Inject]
    private TurnDebugLogger _logger;
    public static string Help(string command, bool verbose)
    {
        return "Saves turn logs as a .txt file.";
    }

    public string Execute(string[] tokens)
    {
        // The arguments are ignored, so any text after the command name changes nothing.
        _logger.SaveToFile();
        return "Done!";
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
