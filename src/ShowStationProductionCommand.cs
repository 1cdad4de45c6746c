/*
 * Console command show_stprod prints a report for one station into the developer console. It finds
 * the station by the id in the first argument, then prints its current receipts, consumable items
 * with prices and additional purchase item. After those come its population and item production
 * orders. Each order's remaining time is its finish time minus the current game time from
 * SpaceTime, formatted as localized days and hours.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("show_stprod")]
public class ShowStationProductionCommand
{
    [Inject]
    private readonly Stations _stations;

    [Inject]
    private readonly SpaceTime _spaceTime;

    public static string Help(string command, bool verbose)
    {
        return "Show station current receipts and production. Syntax: show_stprod <station_id>";
    }

    public string Execute(string[] tokens)
    {
        void Print(string line)
        {
            UI.Get<DevConsole>().PrintText(line);
        }

        string stationId = tokens[0];
        // The first argument is passed to Stations.Get unchanged, so at least one token is needed.
        Station station = _stations.Get(stationId);
        Print("=========================================");
        Print("<b>Station Receipts:</b>");
        foreach (string currentReceipt in station.CurrentReceipts)
        {
            Print(currentReceipt);
        }

        Print("<b>Station input:</b>");
        // Each consumable entry is a key/value pair, printed as the key followed by price and the
        // value.
        foreach (var item in station.ConsumableItems)
        {
            Print($"{item.Key}, price: {item.Value}");
        }

        Print("<b>Station Additional input:</b>");
        // A null or empty id prints the fallback line instead.
        if (!string.IsNullOrEmpty(station.AdditionalPurchaseItemId))
        {
            Print(station.AdditionalPurchaseItemId);
        }
        else
        {
            Print("No additional item");
        }

        // The consumable items are listed again here, under the additional input heading.
        foreach (var consumableItem2 in station.ConsumableItems)
        {
            Print($"{consumableItem2.Key}, price: {consumableItem2.Value}");
        }

        Print("<b>Station population production:</b>");
        foreach (ProduceOrder populationProduceOrder in station.PopulationProduceOrders)
        {
            // Remaining time is FinishTime minus the current game time. For example, finishing at
            // 30 with the time now 20 leaves 10 to format, and an order already past its finish
            // time gives a negative difference.
            var timeToProduce = populationProduceOrder.FinishTime - _spaceTime.Time;
            Print(
                $"{populationProduceOrder.OrderId} count {populationProduceOrder.Count} ends in {FormatHelper.ToLocalizedDaysAndHours(timeToProduce)}");
        }

        Print("<b>Station item production:</b>");
        // Item orders use the same remaining-time calculation as population orders.
        foreach (ProduceOrder itemProduceOrder in station.ItemProduceOrders)
        {
            var timeToProduce = itemProduceOrder.FinishTime - _spaceTime.Time;
            Print(
                $"{itemProduceOrder.OrderId} count {itemProduceOrder.Count} ends in {FormatHelper.ToLocalizedDaysAndHours(timeToProduce)}");
        }

        Print("=========================================");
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
