/*
 * Console command setprice stores a price for an item record id in the world price table. It adds
 * a new entry or replaces the existing one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("setprice")]
public class SetWorldPriceCommand
{
    [Inject]
    private readonly ItemsPrices _itemsPrices;

    public static string Help(string command, bool verbose)
    {
        return "Sets world price for item. Syntax: setprice <item_id> <price>";
    }

    public string Execute(string[] tokens)
    {
        string recordId = tokens[0];
        int price = ParseHelper.ParseInt(tokens[1]);
        // TryAdd fails only when the id already has a price, and then the indexer overwrites it.
        // For example, setprice x 50 followed by setprice x 70 leaves 70.
        if (!_itemsPrices.Prices.TryAdd(recordId, price))
        {
            _itemsPrices.Prices[recordId] = price;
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
}
