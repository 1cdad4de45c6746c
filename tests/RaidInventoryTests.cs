/*
 * Drives the game through scripted keys, clicks and console commands to check what the raid
 * inventory does with items: picking up and eating, equipping, unloading and reloading, bandaging,
 * dropping, wearing and trading at the station stash. Each test starts a station visit through
 * RaidStartTests.StartStationVisit, in most cases fitting gear in the arsenal first through
 * FitFromCargo. It then runs its input inside Game.CaptureErrors and checks the dungeon state
 * afterwards. The item helpers find the showing ItemSlot that holds an item id and hover it
 * through HostInput. RightClick has to come before ClickCommand, because the command button is
 * looked up in the context menu the right click opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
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
            Creatures creatures = Dungeon.Get<Creatures>();
            Inventory inventory = creatures.Player.CreatureData.Inventory;
            string errors = Game.CaptureErrors(() =>
            {
                // The backquote opens the console before the typed command and closes it again
                // afterwards.
                Game.Run("key BackQuote", "frames 2", "type food 50", "key Return", "key BackQuote", "frames 2");
                // Picks the floor pile that holds a ration_pack; First throws if the console
                // command put none on the floor.
                CellPosition ration = Dungeon.Get<ItemsOnFloor>().Values.First(i => i.Storage.Items.Any(x => x.Id == "ration_pack")).pos;
                // Away from it, the inventory shows no storage view.
                Game.Run("key I", "frames 3");
                Assert.DoesNotContain(Localization.Get("ui.inventory.takeall"), Game.Screen());
                // The second press closes the inventory again before the walk.
                Game.Run("key I", "frames 3");
                WalkTo(ration);
                // The floor's own key opens the inventory on the floor tab, the floor's view alone.
                Game.Run("key G", "frames 3");
                // Regex.Escape makes the localized caption match literally, and Single requires it
                // to appear exactly once on screen.
                Assert.Single(Regex.Matches(Game.Screen(), Regex.Escape(Localization.Get("ui.inventory.takeall"))));
                // The two asserts that follow check both ends of the move: the ration is in the
                // backpack and the floor pile is empty.
                CtrlClick(Slot("ration_pack"));
                Assert.Equal(new[] { "ration_pack" }, inventory.BackpackStore.Items.Select(i => i.Id));
                Assert.True(Dungeon.Get<ItemsOnFloor>().Get(ration).Storage.Empty);

                RightClick(Slot("ration_pack"));
                ClickCommand("ui.context.Eat");
                Game.Run("frames 30");
            });

            // Checked after the capture block, once the 30 frames for eating have run.
            Assert.Equal(90, creatures.Player.CreatureData.Starvation.CurrentLevel);
            // The eaten ration leaves its wrapper, the table's garbage item.
            Assert.Equal(new[] { "scrap_metal" }, inventory.BackpackStore.Items.Select(i => i.Id));
            // The captured error log is the failure message, so a failing run shows what the game
            // logged.
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void ThePistolFittedAtTheArsenalIsUnequippedEquippedUnloadedAndReloadedInTheRaid()
        {
            // Errors logged during setup are kept and added to the ones from the block below.
            string errors = RaidStartTests.StartStationVisit(atArsenal: () => FitFromCargo("pistol_p9", "ammo_9mm"));
            Inventory inventory = Dungeon.Get<Creatures>().Player.CreatureData.Inventory;
            BasePickupItem pistol = inventory.CurrentWeapon;
            WeaponComponent weapon = pistol.Comp<WeaponComponent>();
            // The total counts rounds in the backpack stacks plus those in the magazine, so an
            // unload leaves it unchanged.
            int ammo = Ammo(inventory) + weapon.CurrentAmmo;
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("key I", "frames 3");
                RightClick(Slot("pistol_p9"));
                ClickCommand("ui.context.Unequip");
                Assert.Contains(pistol, inventory.BackpackStore.Items);
                // With the pistol unequipped, the current weapon falls back to fist_human.
                Assert.Equal("fist_human", inventory.CurrentWeapon.Id);
                RightClick(Slot("pistol_p9"));
                ClickCommand("ui.context.Equip");
                Assert.Same(pistol, inventory.CurrentWeapon);

                RightClick(Slot("pistol_p9"));
                ClickCommand("ui.context.UnloadAmmo");
                Game.Run("frames 30");
                Assert.Equal(0, weapon.CurrentAmmo);
                // After the unload every round is in the backpack, so the backpack count equals
                // the total.
                Assert.Equal(ammo, Ammo(inventory));
                // The reload takes the rounds from the backpack at once; they are in the magazine
                // when the reload's turn is over.
                RightClick(Slot("pistol_p9"));
                ClickCommand("ui.context.Reload");
                // For example, a total of 30 with a MaxAmmo of 15 leaves 15 in the backpack as
                // soon as Reload is clicked.
                Assert.Equal(ammo - weapon.MaxAmmo, Ammo(inventory));
                // The pistol stays locked and its magazine empty until the reload's turn ends.
                Assert.True(pistol.Locked);
                Assert.Equal(0, weapon.CurrentAmmo);
                // The empty weapon brought up its hint meanwhile.
                CloseHints();
                // The inventory closed, a skipped turn ends the reload.
                Game.Run("key I", "frames 3", "key Space", "frames 60");
            });

            // After the skipped turn the magazine is full and the backpack count has not changed.
            Assert.Equal(weapon.MaxAmmo, weapon.CurrentAmmo);
            Assert.Equal(ammo - weapon.MaxAmmo, Ammo(inventory));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void ACutArmBandagedFromTheBackpackHealsWhenTheDressingsTurnsAreOver()
        {
            string errors = RaidStartTests.StartStationVisit(atArsenal: () => FitFromCargo("bandage"));
            Player player = Dungeon.Get<Creatures>().Player;
            BodyPartWound cut = null;
            errors += Game.CaptureErrors(() =>
            {
                // The console inflicts the wound; Single fails unless it produced exactly one
                // wound effect.
                Game.Run("key BackQuote", "frames 2", "type wound lacer Arm", "key Return", "key BackQuote", "frames 2");
                cut = Wounds(player).Single();
                Assert.Equal("wound_cut", cut.WoundTypeId);
                CloseHints();

                Game.Run("key I", "frames 3");
                RightClick(Slot("bandage"));
                ClickCommand("ui.context.FixWound");
                // The health monitor opens to pick the wounded part.
                WoundSlot arm = UI.Get<HealthScreen>().GetComponentsInChildren<WoundSlot>().First(s => s.WoundSlotId == cut.WoundSlotId);
                HostInput.Click(arm.gameObject);
                Game.Run("frames 10");
                Assert.True(cut.IsFixated);
                Assert.DoesNotContain(player.CreatureData.Inventory.BackpackStore.Items, i => i.Id == "bandage");

                // The dressing's 0.8 for a cut on the wound's own 0.2: the cut heals for sure when
                // its turns are over.
                Game.Run("key Escape", "frames 3");
                // Six skipped turns of 60 frames each, so that the dressing's turns run out.
                for (int i = 0; i < 6; i++)
                {
                    Game.Run("key Space", "frames 60");
                }
            });

            // Wounds takes a fresh snapshot, so it reflects the effects that remain after the
            // turns.
            Assert.Empty(Wounds(player));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AnItemDroppedFromTheContextMenuLiesOnTheFloorUnderThePlayer()
        {
            string errors = RaidStartTests.StartStationVisit(atArsenal: () => FitFromCargo("water_flask"));
            Player player = Dungeon.Get<Creatures>().Player;
            // Single requires the flask to be the only backpack item after fitting.
            BasePickupItem flask = player.CreatureData.Inventory.BackpackStore.Items.Single();
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("key I", "frames 3");
                RightClick(Slot("water_flask"));
                ClickCommand("ui.context.Drop");
            });

            Assert.Empty(player.CreatureData.Inventory.BackpackStore.Items);
            // The floor pile at the player's cell must hold that same flask instance and nothing
            // else.
            Assert.Equal(new[] { flask }, Dungeon.Get<ItemsOnFloor>().Get(player.CreatureData.Position).Storage.Items);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheHelmetCtrlClickedAtTheArsenalIsWornAndTheContextMenuTakesItOffAndPutsItOn()
        {
            string errors = RaidStartTests.StartStationVisit(atArsenal: () => FitFromCargo("helmet_light"));
            Inventory inventory = Dungeon.Get<Creatures>().Player.CreatureData.Inventory;
            // The ctrl-click at the arsenal puts the helmet straight into the helmet slot; ?. lets
            // the assert report a missing helmet instead of throwing.
            BasePickupItem helmet = inventory.HelmetSlot.First;
            Assert.Equal("helmet_light", helmet?.Id);
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("key I", "frames 3");
                RightClick(Slot("helmet_light"));
                ClickCommand("ui.context.Unequip");
                Assert.Contains(helmet, inventory.BackpackStore.Items);
                RightClick(Slot("helmet_light"));
                ClickCommand("ui.context.Equip");
            });

            Assert.Same(helmet, inventory.HelmetSlot.First);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheSpawnRoomsStationStashSellsTheBackpacksRationAndItsCargoTabBuysTheStationsGoods()
        {
            string errors = RaidStartTests.StartStationVisit(atArsenal: () => FitFromCargo("ration_pack"));
            Player player = Dungeon.Get<Creatures>().Player;
            int health = player.CreatureData.Health.Value;
            Inventory inventory = player.CreatureData.Inventory;
            Station station = Dungeon.Get<Stations>().Get(Dungeon.Get<RaidMetadata>().StationId);
            Faction owner = Dungeon.Get<Factions>().Get(station.OwnerFactionId);
            // Setting the points to a known value makes the expected balance 20 plus the sale
            // minus the purchase.
            owner.PlayerTradePoints = 20;
            int rations = station.InternalStorage.CountItems("ration_pack");
            // The sell price is scaled by the difficulty's barter value and rounded; for example,
            // a price of 10 at 0.5 gives 5.
            int sold = Mathf.RoundToInt(TradeSystem.GetItemSellPrice(Dungeon.Get<MagnumProgression>(), owner, station, Dungeon.Get<ItemsPrices>(), "ration_pack") * Dungeon.Get<Difficulty>().Preset.BarterValue);
            // Single requires exactly one obstacle on the map with a StationStash component.
            CellPosition stash = Dungeon.Get<MapObstacles>().Obstacles.Single(o => o.HasComponent<StationStash>()).pos;
            StationTradeItemPanel goods = null;
            errors += Game.CaptureErrors(() =>
            {
                // Beside the stash a click on it opens the inventory on the station's exchange page.
                WalkTo(new CellPosition(stash.X, stash.Y - 2));
                WalkTo(new CellPosition(stash.X, stash.Y - 1));
                Game.Run($"cell {stash.X} {stash.Y}", "key Mouse0", "frames 3");
                Assert.Contains("_caption: Exchange", Game.Screen());
                // The transfer moves the backpack items to the trade side and the sale sells them,
                // which leaves both the backpack and the stash empty.
                Game.Run("click _transferToCargoButton", "frames 2", "click _sellButton", "frames 2");
                Assert.Empty(inventory.BackpackStore.Items);
                Assert.True(station.Stash.Empty);
                // The stash's second tab lists the station's goods; one is bought for the owner's points.
                Game.Run("click _tabsRoot/ItemTab(Clone)#2", "frames 2");
                Assert.Contains("_caption: Station cargo", Game.Screen());
                // The panel is kept so that its ItemId can be read in the asserts after the block.
                goods = UnityEngine.Object.FindObjectOfType<StationTradeItemPanel>();
                Game.Run("click StationTradeItemPanel(Clone)/_increaseButton", "frames 2", "click _buyButton", "frames 2");
            });

            Assert.Equal(rations + 1, station.InternalStorage.CountItems("ration_pack"));
            // The purchase is charged at the buy price with no rounding step, unlike the sale.
            Assert.Equal(20 + sold - TradeSystem.GetItemBuyPrice(Dungeon.Get<MagnumProgression>(), owner, station, Dungeon.Get<ItemsPrices>(), goods.ItemId), owner.PlayerTradePoints);
            Assert.Equal(new[] { goods.ItemId }, inventory.BackpackStore.Items.Select(i => i.Id));
            // Nothing on the visit fought the player meanwhile.
            Assert.Equal(health, player.CreatureData.Health.Value);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        /// <summary>
        /// ToList snapshots the wound effects at the moment of the call.
        /// </summary>
        private static IEnumerable<BodyPartWound> Wounds(Player player) => player.CreatureData.EffectsController.OfType<BodyPartWound>().ToList();

        /// <summary>
        /// Adds up StackCount over every 9mm stack in the backpack, since the rounds can be split
        /// across several stacks.
        /// </summary>
        private static int Ammo(Inventory inventory) => inventory.BackpackStore.Items.Where(i => i.Id == "ammo_9mm").Sum(i => i.StackCount);

        /// <summary>
        /// Looked up on each access, so it returns the dungeon mode of the current run.
        /// </summary>
        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;

        /// <summary>Clicks the map at the cell, a turn's walk at a time, until the player stands there.</summary>
        private static void WalkTo(CellPosition cell)
        {
            Creatures creatures = Dungeon.Get<Creatures>();
            // At most 20 clicks of 120 frames each, stopping as soon as the player stands on the
            // cell; the assert below fails if the cell is never reached.
            for (int i = 0; i < 20 && !creatures.Player.CreatureData.Position.Equals(cell); i++)
            {
                Game.Run($"cell {cell.X} {cell.Y}", "key Mouse0", "frames 120");
            }
            Assert.Equal(cell, creatures.Player.CreatureData.Position);
        }

        /// <summary>In the open arsenal: the console's items into the ship cargo, then each item of the ids ctrl-clicked onto the mercenary.</summary>
        private static void FitFromCargo(params string[] itemIds)
        {
            // Spawns the items through the console; Slot then throws for any id that no showing
            // slot holds.
            Game.Run("key BackQuote", "frames 2", "type allitems", "key Return", "key BackQuote", "frames 2");
            foreach (string id in itemIds)
            {
                CtrlClick(Slot(id));
            }
        }

        /// <summary>Reads and closes the tutorial hints showing.</summary>
        private static void CloseHints()
        {
            // Closes at most three hints, so a hint that keeps coming back cannot hold the loop
            // forever.
            for (int i = 0; i < 3 && UI.IsShowing<NarrativeTextScreen>(); i++)
            {
                Game.Run("click _okButton", "frames 2");
            }
        }

        /// <summary>The showing item slot that holds an item of the id.</summary>
        private static ItemSlot Slot(string itemId)
        {
            // Only active, enabled slots with an item count; First throws when none holds the id.
            return UnityEngine.Object.FindObjectsOfType<ItemSlot>().First(s => s.isActiveAndEnabled && s.Item != null && s.Item.Id == itemId);
        }

        /// <summary>A click over the slot with the left control held.</summary>
        private static void CtrlClick(ItemSlot slot)
        {
            HostInput.PointerEnter(slot.gameObject);
            // Left control is held only around the primary click, so the click counts as a
            // ctrl-click, and the pointer leaves afterwards.
            Game.Run("press LeftControl", "key Mouse0", "release LeftControl", "frames 3");
            HostInput.PointerExit(slot.gameObject);
        }

        private static void RightClick(ItemSlot slot)
        {
            HostInput.PointerEnter(slot.gameObject);
            // The pointer stays over the slot while the context menu opens.
            Game.Run("key Mouse1", "frames 2");
        }

        private static void ClickCommand(string caption)
        {
            // Skips inactive buttons and matches the localized caption without regard to case.
            CommonButton button = UI.Get<CommonContextMenu>().commandButtons.First(b => b.gameObject.activeSelf && b.captionText.text.Contains(Localization.Get(caption), StringComparison.OrdinalIgnoreCase));
            HostInput.PointerExit(button.gameObject);
            HostInput.Click(button.gameObject);
            // The inventory pauses its pointer for a tenth of a second after a command.
            Game.Run("frames 10");
        }
    }
}
