/*
 * Console command allitems: walks every record in Data.Items, skips custom, placeholder-ammo and
 * implicit weapon or ammo records, creates one inventory item for each record left and adds it to
 * the ship cargo. If the arsenal screen is open it is refreshed afterwards so the new cargo shows.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("allitems")]
    public class AllItemsCommand
    {
        [Inject] private readonly MagnumCargo _magnumCargo;
        [Inject] private readonly SpaceTime _spaceTime;

        public static string Help(string command, bool verbose)
        {
            return "Add all items in ship cargo.";
        }

        public string Execute(string[] tokens)
        {
            foreach (var item in Data.Items.Records)
            {
                // The id filter is a substring test, so any id containing "_custom" or
                // "placeholder_ammo" anywhere is skipped.
                if (!item.Id.Contains("_custom")&& !item.Id.Contains("placeholder_ammo"))
                {
                    // Only composite records are checked for weapon and ammo parts; any other
                    // record goes straight to creation.
                    if (item is CompositeItemRecord weaponRecord)
                    {
                        var weapon = weaponRecord.GetRecord<WeaponRecord>();
                        // The property pattern is false when GetRecord returns null, so a
                        // composite with no weapon part falls through to the ammo check.
                        if (weapon is { IsImplicit: true })
                        {
                            continue;
                        }

                        var ammo = weaponRecord.GetRecord<AmmoRecord>();
                        if (ammo is { IsImplictedAmmo: true })
                        {
                            continue;
                        }
                    }
                    
                    var itemcreated=   SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(item.Id);
                    
                    MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, itemcreated);
                }
            }
            // The refresh runs once, after all items are added, and only while the screen is
            // showing.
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
