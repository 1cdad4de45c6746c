/*
 * Console command set_original_mercenary calls SetOriginalMercenary on the player held by the
 * injected Creatures service.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("set_original_mercenary")]
public class SetOriginalMercenaryCommand
{
    [Inject]
    private Creatures _creatures;

    public static string Help(string command, bool verbose)
    {
        return "Changes mercenary of a player. Syntax: change_mercenary <mobClassId>";
    }

    public string Execute(string[] tokens)
    {
        // No argument is passed on, so any text after the command name has no effect.
        _creatures.Player.SetOriginalMercenary();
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
