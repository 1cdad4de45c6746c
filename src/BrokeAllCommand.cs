/*
 * Console command break_slots: breaks every non-empty inventory slot whose first item has a
 * BreakableItemComponent, then refreshes the mercenary's resistances and the inventory screen's
 * drag controller.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("break_slots")]
    public class BrokeAllCommand
    {
        [Inject] private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Broke all active slots on player.";
        }

        public string Execute(string[] tokens)
        {
            var player = _creatures.Player;
            foreach (var itemStorage in player.CreatureData.Inventory.Slots)
            {
                // Empty is tested before First is read, and slots whose item has no breakable
                // component are skipped.
                if(!itemStorage.Empty && itemStorage.First.Comp<BreakableItemComponent>() != null)
                {
                    var comp = itemStorage.First.Comp<BreakableItemComponent>();
                   // Break is given MaxDurability, the item's full durability amount.
                   comp.Break(comp.MaxDurability);
                }
            }
            // Resistances are recalculated once, after every item is broken.
            player.Mercenary.CreatureData.RefreshResists();
            UI.Get<InventoryScreen>().DragControllerRefreshCallback();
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
