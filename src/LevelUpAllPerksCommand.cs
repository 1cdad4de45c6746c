/*
 * Console command that levels up every perk listed in Data.Perks.Ids on the player's mercenary and
 * ignores any arguments. Each id goes in turn to PerkSystem.LevelUpPerkById along with the
 * injected perk factory.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("allperks")]
    public class LevelUpAllPerksCommand
    {
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly PerkFactory _perkFactory;

        public static string Help(string command, bool verbose)
        {
            return "Level up all perks.";
        }

        public string Execute(string[] tokens)
        {
            var merc = _creatures.Player;

            // Makes one call per id, so each perk is raised once per run of the command; tokens
            // are never read.
            foreach (var perkId in Data.Perks.Ids)
            {
                PerkSystem.LevelUpPerkById(perkId, merc.Mercenary, _perkFactory);
            }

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
