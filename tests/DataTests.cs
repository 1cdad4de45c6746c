using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace MELLAFEN.Tests
{
    /// <summary>
    /// What the data gives the raid: the medic's skin, a corpse on its cell.
    /// </summary>
    public class DataTests
    {
        [Fact]
        public void TheMedicChosenForAStationVisitGoesIntoTheRaid()
        {
            string errors = RaidStartTests.StartStationVisit(mercenary: 1);
            errors += Game.CaptureErrors(() => Game.Run("frames 30"));

            Assert.Contains("[DungeonHudScreen]", Game.Screen());
            Assert.Equal(MercenaryState.InRaid, Dungeon.Get<Mercenaries>().Get("merc_medic").State);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheGuardsGrenadeIsTakenFromItsCorpseOnTheInventoryKey()
        {
            RaidStartTests.StartStationVisit();
            Player player = Dungeon.Get<Creatures>().Player;
            // The visit places no creature: a guard of the data's class is brought in.
            CellPosition guard = new CellPosition(player.CreatureData.Position.X + 3, player.CreatureData.Position.Y + 2);
            CombatTests.Spawn(guard, "mob_guard");
            Inventory inventory = player.CreatureData.Inventory;
            string errors = Game.CaptureErrors(() =>
            {
                // The guard dies where it stands; the player is brought onto its corpse's cell and opens the inventory there.
                Game.Run("key BackQuote", "frames 2", "type kill_all", "key Return", "key BackQuote", "frames 60");
                Game.Run($"cell {guard.X} {guard.Y}", "key BackQuote", "frames 2", "type tp_cursor", "key Return", "key BackQuote", "frames 2", "key I", "frames 3");
                Assert.True(UI.IsShowing<CorpseInspectWindow>());
                ItemSlot grenade = Object.FindObjectsOfType<ItemSlot>().First(s => s.isActiveAndEnabled && s.Item != null && s.Item.Id == "frag_grenade");
                HostInput.PointerEnter(grenade.gameObject);
                Game.Run("key Mouse0", "key LeftControl", "frames 3");
            });

            Assert.Contains(inventory.Storages.SelectMany(s => s.Items), i => i.Id == "frag_grenade");
            Assert.True(!errors.Contains("Exception"), errors);
        }

        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;
    }
}
