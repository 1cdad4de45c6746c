/*
 * Console command that sets the player's reputation with one faction to a given value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("reputation")]
    public class ReputationCommand
    {
        [Inject] private readonly Factions _factions;

        public static string Help(string command, bool verbose)
        {
            return "Change reputation with faction. Syntax: reputation <faction_id> <reputation_value>";
        }

        public string Execute(string[] tokens)
        {
            var factionId = tokens[0];
            // The value replaces the reputation instead of adding to it, unlike the money command,
            // which adds; for example, reputation f 25 gives exactly 25 whatever the earlier value
            // was.
            var reputation = ParseHelper.ParseFloat(tokens[1]);
            _factions.Get(factionId).PlayerReputation = reputation;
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
