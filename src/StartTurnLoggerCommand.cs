/*
 * Console command start_turn_logger turns on the injected TurnDebugLogger by setting its IsActive
 * flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("start_turn_logger")]
public class StartTurnLoggerCommand
{
    [Inject]
    private TurnDebugLogger _turnLogger;
    
    public static string Help(string command, bool verbose)
    {
        return "Turns on turn debug logger";
    }

    public string Execute(string[] tokens)
    {
        // This only sets the flag to true; nothing in this command turns it back off.
        _turnLogger.IsActive = true;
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
