/*
 * Console command set_alliance finds the monster on the map cell under the mouse cursor. It
 * overwrites that monster's creature alliance with the enum value named by the first argument.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("set_alliance")]
public class SetAllianceCommand
{
    [Inject]
    private readonly MapRenderer _mapRenderer;

    [Inject]
    private readonly MapGrid _mapGrid;

    [Inject]
    private readonly Creatures _creatures;

    public static string Help(string command, bool verbose)
    {
        return "Set alliance of monster under cursor. Syntax: set_alliance <CreatureAlliance>.";
    }

    public string Execute(string[] tokens)
    {
        CellPosition cellUnderCursor = _mapRenderer.GetCellUnderCursor();
        // Only a Monster on the cursor cell counts, so an empty cell ends the command before any
        // argument is read.
        Monster monster = _creatures.GetMonster(cellUnderCursor.X, cellUnderCursor.Y);
        if (monster == null)
        {
            return "No Monsters Found";
        }

        // Matching ignores letter case. A name that matches no CreatureAlliance member makes
        // Enum.Parse throw, and then the alliance is left unchanged.
        CreatureAlliance newAlliance = Enum.Parse<CreatureAlliance>(tokens[0], ignoreCase: true);
        monster.CreatureData.CreatureAlliance = newAlliance;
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
