/*
 * Console command that reads the cell under the cursor and checks the creature registry for a
 * monster there, answering "No monsters found" or "done!".
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "wait_follow"
    })]
    public class WaitFollowingCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Makes following monster under cursor wait while following.";
        }

        public string Execute(string[] tokens)
        {
            CellPosition cellUnderCursor = this._mapRenderer.GetCellUnderCursor();
            // The cursor cell's X and Y are passed separately, and a null result produces the "No
            // monsters found" reply.
            if (this._creatures.GetMonster(cellUnderCursor.X, cellUnderCursor.Y) == null)
            {
                return "No monsters found";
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

        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [Inject(false)]
        private readonly Creatures _creatures;
    }
}
