/*
 * Console command addvisual: parses a CreatureVisualState name and adds that state to the player's
 * 3D view.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("addvisual")]

    public class AddVisualCommand
    {
        [Inject] private readonly Creatures _creatures;
        
        public static string Help(string command, bool verbose)
        {
            return "Set player visual state. Syntax: addvisual <creature_visual_state>";
        }

        public string Execute(string[] tokens)
        {
            // This Enum.Parse has no ignoreCase argument, so the token must match the member
            // name's case exactly; the variable named level holds the parsed visual state.
            var level = Enum.Parse<CreatureVisualState>(tokens[0]);
          _creatures.Player.Creature3dView.AddVisualState(level);
          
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
