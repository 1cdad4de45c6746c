/*
 * Console command that levels up one perk, named by the first argument, on the player's mercenary
 * through PerkSystem.LevelUpPerkById and the injected perk factory.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("perk")]
    public class LevelUpPerkCommand
    {
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly PerkFactory _perkFactory;

        public static string Help(string command, bool verbose)
        {
            return "Level up perk. Syntax: perk <perk_id>";
        }

        public string Execute(string[] tokens)
        {
            var merc = _creatures.Player;

            // The id is passed exactly as typed, with no lookup here; with no argument, tokens[0]
            // throws IndexOutOfRangeException before anything changes.
            PerkSystem.LevelUpPerkById(tokens[0], merc.Mercenary, _perkFactory);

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
