/*
 * Console command that adds the fixed perk id "bramengine_department" to the injected
 * MagnumProgression held in _magnumSpaceship.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "unlockengine"
    })]
    public class UnlockBramEngineCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Unlock Bramfatura Engine Department in magnum.";
        }

        public string Execute(string[] tokens)
        {
            // The second AddPerk argument is false here, as in the unlockmagnum command.
            this._magnumSpaceship.AddPerk("bramengine_department", false);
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
        private readonly MagnumProgression _magnumSpaceship;
    }
}
