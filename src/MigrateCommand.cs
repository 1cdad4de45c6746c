/*
 * Console command that orders one monster, chosen by numeric creature id, to migrate to the map
 * cell under the mouse cursor through its behaviour's DemandMigration.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("migrate")]
    public class MigrateCommand
    {
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly MapRenderer _mapRenderer;

        public static string Help(string command, bool verbose)
        {
            return "Migrates monster to cell under cursor. Syntax: migrate <monster_id>";
        }

        public string Execute(string[] tokens)
        {
            CellPosition position = _mapRenderer.GetCellUnderCursor();
            // int.Parse throws on a non-numeric or missing argument; the cursor cell has been read
            // by then, but nothing has been changed.
            int id = int.Parse(tokens[0]);
            var creature = _creatures.GetCreature(id);
            // Rejects both an unknown id and a creature that is not a Monster, and returns the
            // message instead of done!.
            if (creature == null || creature is not Monster monster) return "No Monster Found";
            monster.Behaviour.DemandMigration(position);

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
