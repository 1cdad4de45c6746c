using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace MELLAFEN.Tests
{
    public class RaidInventoryTests
    {
        [Fact]
        public void TheRationOnTheFloorIsPickedUpByCtrlClickAndEatenFromTheContextMenu()
        {
            RaidStartTests.StartStationVisit();
            // The guard goes first, so no turn of its own comes between the player's steps.
            // (Its corpse does not spawn yet: the corpse map object is missing.)
            Game.Run("key BackQuote", "frames 2", "type kill_all", "key Return", "key BackQuote", "frames 60");
            Creatures creatures = Dungeon.Get<Creatures>();
            Inventory inventory = creatures.Player.CreatureData.Inventory;
            string errors = Game.CaptureErrors(() =>
            {
                Game.Run("key BackQuote", "frames 2", "type food 50", "key Return", "key BackQuote", "frames 2");
                CellPosition ration = Dungeon.Get<ItemsOnFloor>().Values.First(i => i.Storage.Items.Any(x => x.Id == "ration_pack")).pos;
                WalkTo(ration);
                // The floor's own key opens the inventory on the floor tab.
                Game.Run("key G", "frames 3");
                Assert.Contains("[InventoryScreen]", Game.Screen());
                CtrlClick(Slot("ration_pack"));
                Assert.Equal(new[] { "ration_pack" }, inventory.BackpackStore.Items.Select(i => i.Id));
                Assert.True(Dungeon.Get<ItemsOnFloor>().Get(ration).Storage.Empty);

                RightClick(Slot("ration_pack"));
                ClickCommand("ui.context.Eat");
                Game.Run("frames 30");
            });

            Assert.Equal(90, creatures.Player.CreatureData.Starvation.CurrentLevel);
            // The eaten ration leaves its wrapper, the table's garbage item.
            Assert.Equal(new[] { "scrap_metal" }, inventory.BackpackStore.Items.Select(i => i.Id));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;

        /// <summary>Clicks the map at the cell, a turn's walk at a time, until the player stands there.</summary>
        private static void WalkTo(CellPosition cell)
        {
            MapRenderer renderer = Dungeon.Get<MapRenderer>();
            Creatures creatures = Dungeon.Get<Creatures>();
            for (int i = 0; i < 20 && !creatures.Player.CreatureData.Position.Equals(cell); i++)
            {
                // Near the cell's far edge from the player, off the player's own figure when the cell is next to it.
                int y = cell.Y < creatures.Player.CreatureData.Position.Y ? 2 : 26;
                Input.mousePosition = renderer.WorldToScreenPos(renderer.ConvertPosAndOffsetToWorld(cell, new CellPosition(14, y)));
                Game.Run("key Mouse0", "frames 120");
            }
            Assert.Equal(cell, creatures.Player.CreatureData.Position);
        }

        /// <summary>The showing item slot that holds an item of the id.</summary>
        private static ItemSlot Slot(string itemId)
        {
            return UnityEngine.Object.FindObjectsOfType<ItemSlot>().First(s => s.isActiveAndEnabled && s.Item != null && s.Item.Id == itemId);
        }

        /// <summary>A click with the left control held as the mouse button comes up, over the slot.</summary>
        private static void CtrlClick(ItemSlot slot)
        {
            HostInput.PointerEnter(slot.gameObject);
            Game.Run("key Mouse0", "key LeftControl", "frames 3");
            HostInput.PointerExit(slot.gameObject);
        }

        private static void RightClick(ItemSlot slot)
        {
            HostInput.PointerEnter(slot.gameObject);
            Game.Run("key Mouse1", "frames 2");
        }

        private static void ClickCommand(string caption)
        {
            CommonButton button = UI.Get<CommonContextMenu>().commandButtons.First(b => b.gameObject.activeSelf && b.captionText.text.Contains(caption, StringComparison.OrdinalIgnoreCase));
            HostInput.PointerExit(button.gameObject);
            HostInput.Click(button.gameObject);
            Game.Run("frames 2");
        }
    }
}
