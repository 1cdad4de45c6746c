/*
 * Console command show_turn_logger spawns a fresh GameObject carrying an AiLogDebugPanel and shows
 * the alternate debug text. It sets the panel to list either all logs or only those of the monster
 * under the cursor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("show_turn_logger")]
public class ShowTurnLoggerCommand
{
    /// <summary>
    /// Holds the object spawned by this command instance's previous run.
    /// </summary>
    private UnityEngine.GameObject _lastSpawnedGO;
    public static string Help(string command, bool verbose)
    {
        return "Shows turn debug logger. Shows all logs of a monster under a cursor. To see all logs type \"show_turn_logger all\"";
    }

    public string Execute(string[] tokens)
    {
        // The previous panel object is destroyed first, so repeated runs replace it instead of
        // adding another.
        if (_lastSpawnedGO != null)
        {
            UnityEngine.Object.Destroy(_lastSpawnedGO);
        }
        
        _lastSpawnedGO = new UnityEngine.GameObject();
        var logDebug = _lastSpawnedGO.AddComponent<AiLogDebugPanel>();
        UI.Staff.AltDebugText.gameObject.SetActive(true);
        // Only the exact lowercase token all selects All mode. Null tokens, no tokens or any other
        // first token fall back to Cursor mode.
        if (tokens != null && tokens.Length >= 1 && tokens[0] == "all")
        {
            logDebug.CurrentMode = AiLogDebugPanel.Mode.All;
        }
        else
        {
            logDebug.CurrentMode = AiLogDebugPanel.Mode.Cursor;
        }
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
