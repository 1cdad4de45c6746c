/*
 * Console command that asks the DungeonGameMode singleton instance to force a regeneration of the
 * current dungeon stage and ignores any arguments.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("dung_regen")]
    public class RegenerateDungeonCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Regenerates stage.";
        }

        public string Execute(string[] tokens)
        {
            // ForceRegenerateDungeon does all of the work; the command reports done! as soon as
            // that call returns.
            SingletonMonoBehaviour<DungeonGameMode>.Instance.ForceRegenerateDungeon();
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
