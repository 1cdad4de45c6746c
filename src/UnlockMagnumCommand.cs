/*
 * Console command that adds the id of every enabled magnum perk record as a perk on the injected
 * MagnumProgression, passing false as the second AddPerk argument.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "unlockmagnum"
    })]
    public class UnlockMagnumCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Unlock all modules in magnum.";
        }

        public string Execute(string[] tokens)
        {
            foreach (MagnumPerkRecord magnumPerkRecord in Data.MagnumPerks.Records)
            {
                // Records whose Enabled flag is false are never added by this command.
                if (magnumPerkRecord.Enabled)
                {
                    this._magnumSpaceship.AddPerk(magnumPerkRecord.Id, false);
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

        [Inject(false)]
        private readonly MagnumProgression _magnumSpaceship;
    }
}
