/*
 * Console command show_reachable scans every cell of the map grid. It paints a debug tile over
 * each cell whose reachable flag is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("show_reachable")]
public class ShowReachableCellsCommand
{
    [Inject]
    private readonly MapGrid _mapGrid;

    public static string Help(string command, bool verbose)
    {
        return "Shows all reachable cells from spawnpoint.";
    }

    public string Execute(string[] tokens)
    {
        // The debug tile renderer comes from the DungeonGameMode singleton rather than from
        // injection.
        DebugDataMapRenderer mapRenderer = SingletonMonoBehaviour<DungeonGameMode>.Instance.DebugMapRenderer;

        // The loops cover x from 0 to MaxWidth-1 and y from 0 to MaxHeight-1, so a 3 by 2 grid
        // checks six cells.
        for (int i = 0; i < _mapGrid.MaxWidth; i++)
        {
            for (int j = 0; j < _mapGrid.MaxHeight; j++)
            {
                if (_mapGrid.GetCell(i, j).ReachableCellFlag)
                {
                    // Cells without the flag get no call, so nothing here clears tiles drawn
                    // earlier.
                    mapRenderer.DrawDebugTile(i, j, 11);
                }
            }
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
