/*
 * Console command set_leader takes the creature on the cell under the cursor. It makes that
 * creature leader of the AI group whose id is the first argument and allows its behaviour to
 * migrate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("set_leader")]
public class SetLeadershipUnderCursorCommand
{
    [Inject]
    private readonly Creatures _creatures;

    [Inject]
    private readonly MapRenderer _mapRenderer;

    public static string Help(string command, bool verbose)
    {
        return "Makes a monster under cursor a leader. Syntax: set_leadership <group id>";
    }

    public string Execute(string[] tokens)
    {
        CellPosition cellUnderCursor = _mapRenderer.GetCellUnderCursor();
        // The cast happens before the null check. Casting a null creature gives null, which leads
        // to the message below.
        Monster monster = (Monster)_creatures.GetCreature(cellUnderCursor.X, cellUnderCursor.Y);
        if (monster == null)
        {
            return "No monster found";
        }

        // int.Parse throws on a non-numeric group id. At that point nothing on the monster has
        // been changed yet, because CanMigrate is set only afterwards.
        monster.ConfigureAIGroup(int.Parse(tokens[0]), isLeader: true);
        monster.Behaviour.CanMigrate = true;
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
