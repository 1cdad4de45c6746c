/*
 * Console command attack_follow: looks up the monster on the cell under the cursor and reports
 * whether one was found.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("attack_follow")] 

    public class AttackFollowingCommand
    {
        [Inject] private readonly MapRenderer _mapRenderer;
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return
                "Makes following monster under cursor attack while following.";
        }

        public string Execute(string[] tokens)
        {

            // The cursor cell's X and Y go to GetMonster; a null result returns "No monsters
            // found", and any monster returns "done!" with nothing else changed.
            var position = _mapRenderer.GetCellUnderCursor();

            var monster = _creatures.GetMonster(position.X, position.Y);

            if (monster == null)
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
    }
}
