/*
 * Console command debugshootpath toggles the static IsDebugShow flag on SelectTargetView. It needs
 * no injected services because the flag is static.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("debugshootpath")]
public class ShowDebugPathCommand
{
    public static string Help(string command, bool verbose)
    {
        return "Show cell-by-cell ballistic path.";
    }

    public string Execute(string[] tokens)
    {
        // The flag is static, so the toggle is shared by every SelectTargetView, and a second run
        // switches it back.
        SelectTargetView.IsDebugShow = !SelectTargetView.IsDebugShow;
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
