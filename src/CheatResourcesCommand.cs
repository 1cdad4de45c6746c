/*
 * Console command cheatresources: gathers each distinct item id used in magnum project prices and
 * magnum perk upgrade prices, then creates the requested number of each and adds them to the ship
 * cargo. The arsenal screen is refreshed afterwards if it is open.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("cheatresources")]
    public class CheatResourcesCommand
    {
        [Inject] private readonly MagnumCargo _magnumCargo;
        [Inject] private readonly SpaceTime _spaceTime;

        public static string Help(string command, bool verbose)
        {
            return "Add all required in magnum projects and modules items to ship cargo. Syntax: cheatresources <count>";
        }

        public string Execute(string[] tokens)
        {
            // idsToAdd keeps insertion order and holds each id once; the Contains checks drop ids
            // that several projects or perks share.
            var idsToAdd = new List<string>();

            foreach(var project in Data.MagnumProjectPrices)
            {
                foreach (var pair in project.ItemsGrades)
                {
                    if (!idsToAdd.Contains(pair.Key))
                    {
                        idsToAdd.Add(pair.Key);
                    }
                }
            }

            foreach (var magnumPerkRecord in Data.MagnumPerks.Records)
            {
                foreach (var perk in magnumPerkRecord.UpgradePrice)
                {
                    if (!idsToAdd.Contains(perk))
                    {
                        idsToAdd.Add(perk);
                    }
                }
            }

            // The count is parsed as a float and the loop runs while i < count, so 3 adds three of
            // each item and 2.5 also adds three (i = 0, 1, 2).
            var count = ParseHelper.ParseFloat(tokens[0]);
            // With N ids and count c, AddCargo runs N × c times; 10 ids and a count of 5 give 50
            // items.
            foreach (var id in idsToAdd)
            {
                for (var i = 0; i < count; i++)
                { 
                    var item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(id);
                    MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, item);
                }
            }

            if (UI.IsShowing<ArsenalScreen>())
            {
                UI.Get<ArsenalScreen>().RefreshView();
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
}
