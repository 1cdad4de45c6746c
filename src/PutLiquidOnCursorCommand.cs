/*
 * Console command that places a liquid of a chosen type and level on the map cell under the mouse
 * cursor through the MapRenderer.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("put_liquid_cursor")]
    public class PutLiquidOnCursorCommand
    {
        [Inject] private readonly MapRenderer _mapRenderer;

        public static string Help(string command, bool verbose)
        {
            return "Puts liquid to cell under cursor. Syntax: put_liquid_cursor <liquidType> <bloodLevel>";
        }

        public string Execute(string[] tokens)
        {
            // Enum.Parse with ignoreCase set to true accepts a LiquidType name in any casing, such
            // as the names liquid_list prints; an unknown name throws ArgumentException.
            var liquidType = System.Enum.Parse<LiquidType>(tokens[0], true);

            // byte.Parse limits the level to 0 through 255, and 256 or a negative value throws
            // OverflowException before the cell is read.
            var liquidLevel = byte.Parse(tokens[1]);

            CellPosition position = _mapRenderer.GetCellUnderCursor();
            _mapRenderer.PutLiquid(position.X, position.Y, liquidLevel, liquidType);

            return "done!";
        }

        // ReSharper disable once UnusedParameter.Global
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
