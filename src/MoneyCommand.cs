/*
 * Console command that adds a given number of trade points to the player's standing with one
 * faction and raises both the spendable balance and the all-time total.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("money")]
    public class MoneyCommand
    {
        [Inject] private readonly Factions _factions;

        public static string Help(string command, bool verbose)
        {
            return "Adds trade points (dignitas) to faction. Syntax: money <faction_id> <trade_points_value>";
        }

        public string Execute(string[] tokens)
        {
            var factionId = tokens[0];
            var tradePoints = ParseHelper.ParseInt(tokens[1]);
            var faction = _factions.Get(factionId);
            // Both counters receive the same amount. For example, adding 500 to a balance of 200
            // gives 700 spendable and also adds 500 to the all-time total; a negative value lowers
            // both.
            faction.PlayerTradePoints += tradePoints;
            faction.AllTimeTradingPoints += tradePoints;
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
