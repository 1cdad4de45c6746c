/*
 * Console command group_add: sets an AI group number, through ConfigureAIGroup, either on the one
 * monster under the cursor or, with "all" as the second token, on every monster in
 * Creatures.Monsters.
 */
using System.Collections.Generic;

namespace MELLAFEN
{

    [ConsoleCommand("group_add")]
    public class AddToAiGroupCommand
    {
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly MapRenderer _mapRenderer;
        public static string Help(string command, bool verbose)
        {
            return "Adds a monster under cursor to group. Type \"group_add all \" to add all monster to group. Syntax: group_add <group id>";
        }

      

        public string Execute(string[] tokens)
        {
            // The "all" branch is checked first, so "group_add 3 all" never reads the cursor;
            // tokens[1] is read only when there are at least two tokens.
            if (tokens.Length>1&&tokens[1]=="all")
            {
                foreach (Monster monster in _creatures.Monsters)
                {
                    // int.Parse runs inside the loop, once per monster, on the same token.
                    monster.ConfigureAIGroup(int.Parse(tokens[0]));
                }
                return "Added all monster to group "+tokens[0];
            }
            
            var position = _mapRenderer.GetCellUnderCursor();
            // The as cast gives null both for an empty cell and for a creature that is not a
            // Monster, and both cases return "No monster found".
            var monsterunder =
                _creatures.GetCreature(position.X, position.Y) as Monster;

            if (monsterunder == null)
            {
                return "No monster found";
            }
            
            monsterunder.ConfigureAIGroup(int.Parse(tokens[0]));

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
