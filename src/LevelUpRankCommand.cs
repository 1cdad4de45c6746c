/*
 * Console command that pushes the player up one rank. It first adds experience to the rank perk,
 * then asks MercenarySystem to perform the rank-up with the injected progression and perk factory.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("rank")]
    public class LevelUpRankCommand
    {
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly MagnumProgression _magnumSpaceship;
        [Inject] private readonly PerkFactory _perkFactory;


        public static string Help(string command, bool verbose)
        {
            return "Level up rank.";
        }

        public string Execute(string[] tokens)
        {
            // Adds an amount equal to the rank perk's MaxExp, with 1 as the second argument,
            // before MercenarySystem.LevelUpRank runs on the next line; arguments are ignored.
            _creatures.Player.CreatureData.RankPerk.AddExp(_creatures.Player.CreatureData.RankPerk.MaxExp, 1);
            MercenarySystem.LevelUpRank(_magnumSpaceship, _creatures.Player.Mercenary, _perkFactory);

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
