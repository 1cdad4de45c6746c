/*
 * Console command add_fire_cursor: parses a fire type name and starts a fire of that type on the
 * map cell under the mouse cursor through FireController.AddFire.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("add_fire_cursor")]
    public class AddFireOnCursorCommand
    {
        [Inject] private readonly FireController _fireController;
        [Inject] private readonly MapRenderer _mapRenderer;

        public static string Help(string command, bool verbose)
        {
            return "Adds fire to cell under cursor. " +
                   "Syntax: add_fire_cursor <fire type>. Fire types: StrongFire, WeakFire";
        }


        public string Execute(string[] tokens)
        {
            // Enum.Parse with ignoreCase true accepts "weakfire" as well as "WeakFire"; an unknown
            // name or a missing token throws rather than returning a message.
            var type = Enum.Parse<EFireType>(tokens[0], true);

            var position = _mapRenderer.GetCellUnderCursor();

            // Every fire this command adds gets null, false, false and 0 for the remaining
            // arguments.
            _fireController.AddFire(position, type, null, false, false, 0);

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
