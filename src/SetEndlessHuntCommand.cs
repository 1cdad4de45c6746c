/*
 * Console command hunt_all walks every entry in the Monsters collection. It switches each one's
 * behaviour to endless hunting, passing force: true.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("hunt_all")]
public class SetEndlessHuntCommand
{
    [Inject]
    private readonly Creatures _creatures;

    public static string Help(string command, bool verbose)
    {
        return "Forces monster to endlessly hunt";
    }

    public string Execute(string[] tokens)
    {
        // Each entry is cast to Monster, so every creature in Monsters has to be a Monster. An
        // empty collection just returns done.
        foreach (Creature monster in _creatures.Monsters)
        {
            ((Monster)monster).Behaviour.SetEndlessHunt(true, force: true);
        }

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
