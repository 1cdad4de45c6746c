using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace MELLAFEN.Tests
{
    public class ShipTests
    {
        [Fact]
        public void AQueuedRecipeTakesItsInputsFromTheCargoAndPutsItsOutputThereAfterItsTime()
        {
            StartInShip();
            BuyPerk("prodline_department");
            Cargo("scrap_metal", 1);
            MagnumCargo cargo = Space.Get<MagnumCargo>();
            int bandages = Count(cargo, "bandage");

            // The production department (the module's first), its first empty line, the bandage recipe.
            Click(UI.Get<SpaceshipScreen>().GetComponentInChildren<MagnumModuleDepartmentPanel>());
            CloseHints();
            Click(UI.Get<MagnumProductionWindow>().GetComponentInChildren<ItemProductionPanel>());
            Click(UI.Get<MagnumSelectItemToProduceWindow>().GetComponentsInChildren<ItemReceiptPanel>().First(p => p.Receipt.OutputItem == "bandage"));
            Click(UI.Get<CommonContextMenu>().transform.Find("Command1"));

            Assert.Equal(0, Count(cargo, "scrap_metal"));
            ProduceOrder order = Assert.Single(cargo.ItemProduceOrders[0]);
            Assert.Equal("bandage", order.OrderId);
            Assert.Equal(2, order.DurationInHours);

            // Back to the space HUD, where time passes: a minute of game time a frame at x1.
            Click(UI.Get<SpaceshipScreen>().transform.Find("_backButton"));
            Click(UI.Get<SpaceshipScreen>().transform.Find("_backButton"));
            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            Game.Run("frames 60");
            Assert.Equal(bandages, Count(cargo, "bandage"));
            while (Space.SpaceTime.Time < order.FinishTime)
            {
                Game.Run("frames 60");
            }
            Game.Run("frames 2");
            Assert.Equal(bandages + 1, Count(cargo, "bandage"));
            Assert.Empty(cargo.ItemProduceOrders[0]);
        }

        [Fact]
        public void SortingACargoTabSendsEachItemToTheLastSortedTabWhoseItemClassesTakeIt()
        {
            StartInShip();
            Cargo("scrap_metal", 2);
            Cargo("ammo_9mm", 5);
            MagnumCargo cargo = Space.Get<MagnumCargo>();
            int scrap = Count(cargo, "scrap_metal");
            int ammo = Count(cargo, "ammo_9mm");
            Game.Run("click _arsenalButton", "frames 2");
            CloseHints();

            // The second tab leaves out weapons and ammo; the tabs after it are not sorted into.
            Game.Run("click _sortArsenalButton", "frames 2");
            Assert.Equal(scrap, cargo.ShipCargo[1].CountItems("scrap_metal"));
            Assert.Equal(ammo, cargo.ShipCargo[0].CountItems("ammo_9mm"));

            // Parts left out of the second tab in its settings: sorting it sends them back to the first.
            ItemTab[] tabs = UI.Get<ArsenalScreen>().GetComponentsInChildren<ItemTab>();
            Click(tabs[1]);
            Game.Run("click _manageTabButton", "frames 2");
            Click(UI.Get<ManageCargoTabScreen>().GetComponentsInChildren<QToggle>().First(t => t.name == nameof(ItemClass.Parts)).transform.Find("_toggle"));
            Click(UI.Get<ManageCargoTabScreen>().transform.Find("_backButton"));
            Assert.Contains(ItemClass.Parts, cargo.Tabs[1].ExcludeFilter);
            Game.Run("click _sortArsenalButton", "frames 2");
            Assert.Equal(0, cargo.ShipCargo[1].CountItems("scrap_metal"));
            Assert.Equal(scrap, cargo.ShipCargo[0].CountItems("scrap_metal"));
        }

        [Fact]
        public void ARecipeWhoseInputsTheCargoLacksIsNotQueued()
        {
            StartInShip();
            BuyPerk("prodline_department");
            MagnumCargo cargo = Space.Get<MagnumCargo>();
            Assert.Equal(0, Count(cargo, "scrap_metal"));

            Click(UI.Get<SpaceshipScreen>().GetComponentInChildren<MagnumModuleDepartmentPanel>());
            CloseHints();
            Click(UI.Get<MagnumProductionWindow>().GetComponentInChildren<ItemProductionPanel>());
            Click(UI.Get<MagnumSelectItemToProduceWindow>().GetComponentsInChildren<ItemReceiptPanel>().First(p => p.Receipt.OutputItem == "bandage"));

            Assert.False(UI.IsShowing<CommonContextMenu>());
            Assert.Empty(cargo.ItemProduceOrders[0]);
        }

        [Fact]
        public void AWeaponProjectCostsItsPriceAndCompletesOverTimeAfterWhichProductionMakesTheModifiedItem()
        {
            StartInShip();
            BuyPerk("prodline_department");
            BuyPerk("weaponstation_department");
            Cargo("scrap_metal", 10);
            Cargo("circuit_board", 3);
            MagnumCargo cargo = Space.Get<MagnumCargo>();

            // The pistol that the start unlocks, its damage raised two steps.
            NewPistolProject(2);
            Game.Run("click _startDevelopmentButton", "frames 2");

            // Two steps of a start cost of 4: 5 and 6, each paid first in scrap (2 a unit), the rest in boards.
            Assert.Equal(5, Count(cargo, "scrap_metal"));
            Assert.Equal(2, Count(cargo, "circuit_board"));
            MagnumProject project = Assert.Single(Space.Get<MagnumProjects>().Values);
            Assert.True(project.IsInDevelopment);
            Assert.Equal(13, (project.FinishTime - project.StartTime).TotalHours);
            Assert.Contains("[MagnumProjectsWindow]", Game.Screen());

            // At x100 on the space HUD the project finishes within its hours.
            Click(UI.Get<MagnumProjectsWindow>().transform.Find("_backButton"));
            Click(UI.Get<SpaceshipScreen>().transform.Find("_backButton"));
            Click(UI.Get<SpaceshipScreen>().transform.Find("_backButton"));
            Game.Run("click _timeX100", "frames 2");
            while (Space.SpaceTime.Time < project.FinishTime)
            {
                Game.Run("frames 1");
            }
            Game.Run("frames 2");
            Assert.False(project.IsInDevelopment);
            Assert.Equal(2, project.ModificationsCount);
            Assert.Equal(10, Data.Items.GetSimpleRecord<WeaponRecord>("pistol_p9_custom").Damage.minDmg);

            // The pistol's recipe now makes the modified pistol.
            Game.Run("click _shipButton", "frames 2", "click _button", "frames 2");
            Click(UI.Get<SpaceshipScreen>().GetComponentInChildren<MagnumModuleDepartmentPanel>());
            Click(UI.Get<MagnumProductionWindow>().GetComponentInChildren<ItemProductionPanel>());
            Click(UI.Get<MagnumSelectItemToProduceWindow>().GetComponentsInChildren<ItemReceiptPanel>().First(p => p.Receipt.OutputItem == "pistol_p9"));
            Click(UI.Get<CommonContextMenu>().transform.Find("Command1"));
            Assert.Equal("pistol_p9_custom", Assert.Single(cargo.ItemProduceOrders[0]).OrderId);
        }

        [Fact]
        public void AProjectWhosePriceTheCargoLacksDoesNotStart()
        {
            StartInShip();
            BuyPerk("weaponstation_department");
            Cargo("scrap_metal", 4);
            Cargo("circuit_board", 1);
            MagnumCargo cargo = Space.Get<MagnumCargo>();

            // One step costs 5 (2 scrap, 1 board); the second 6 more (3 scrap): 5 scrap in all.
            NewPistolProject(1);
            Assert.True(UI.Get<MagnumCreateProjectWindow>().transform.Find("_startDevelopmentButton").GetComponent<CommonButton>().IsInteractable);
            NewPistolProject(1);
            Assert.False(UI.Get<MagnumCreateProjectWindow>().transform.Find("_startDevelopmentButton").GetComponent<CommonButton>().IsInteractable);
            Game.Run("click _startDevelopmentButton", "frames 2");

            Assert.Empty(Space.Get<MagnumProjects>().Values);
            Assert.Equal(4, Count(cargo, "scrap_metal"));
            Assert.Contains("Not enough resources", Game.Screen());
        }

        [Fact]
        public void ARaidsWorkbenchCraftsItsRecipesFromTheMercenarysInventory()
        {
            RaidStartTests.StartStationVisit();
            Creature player = SingletonMonoBehaviour<DungeonGameMode>.Instance.Get<Creatures>().Player;
            Inventory inventory = player.CreatureData.Inventory;
            BasePickupItem scrap = ItemFactory.Instance.CreateForInventory("scrap_metal", false);
            scrap.StackCount = 1;
            Assert.True(inventory.TakeOrEquip(scrap, true));
            int bandages = inventory.GetSpecificItemCount("bandage");

            // The spawn room's workbench lists its recipes; the repair kit's inputs are missing.
            UnityEngine.Object.FindObjectOfType<Workbench>().DoInteraction();
            Game.Run("frames 2");
            Assert.Contains("_caption: Workbench", Game.Screen());
            WorkbenchReceiptPanel[] panels = UI.Get<WorkbenchWindow>().GetComponentsInChildren<WorkbenchReceiptPanel>();
            Assert.Equal(new[] { "bandage", "repair_kit" }, panels.Select(p => p.Receipt.OutputItem));
            Assert.False(panels[1].HasCompsToCraft);

            Click(panels[0]);
            Click(UI.Get<CommonContextMenu>().transform.Find("Command1"));
            Assert.Equal(bandages + 1, inventory.GetSpecificItemCount("bandage"));
            Assert.Equal(0, inventory.GetSpecificItemCount("scrap_metal"));
        }

        private static int Count(MagnumCargo cargo, string itemId) => cargo.ShipCargo.Sum(s => s.CountItems(itemId));

        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        /// <summary>
        /// A new game, from the space HUD to the ship screen, its hint read.
        /// </summary>
        private static void StartInShip()
        {
            Game.Boot();
            Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2", "click _newSlotButton", "frames 2",
                "click _startBtn", "frames 900", "click _shipButton", "frames 2");
            CloseHints();
        }

        /// <summary>
        /// Buys a perk of the ship's module through its tech tree and closes the tree, leaving the
        /// module window open.
        /// </summary>
        private static void BuyPerk(string perkId)
        {
            if (!UI.Get<SpaceshipScreen>().GetComponentInChildren<MagnumModuleWindow>())
            {
                Game.Run("click _button", "frames 2");
            }
            Game.Run("click _upgradeButton", "frames 2");
            Click(UI.Get<MagnumModuleTechTreeWindow>().GetComponentsInChildren<MagnumTechTreePanel>().First(p => p.Record.Id == perkId).transform.Find("_button"));
            Game.Run("click _yesButton", "frames 2", "click _closeButton", "frames 2");
        }

        /// <summary>
        /// Puts count units of an item in the ship's cargo, as a trade or a raid brings them.
        /// </summary>
        private static void Cargo(string itemId, int count)
        {
            for (int i = 0; i < count; i++)
            {
                BasePickupItem item = ItemFactory.Instance.CreateForInventory(itemId, false);
                item.StackCount = 1;
                MagnumCargoSystem.AddCargo(Space.Get<MagnumCargo>(), Space.SpaceTime, item);
            }
        }

        /// <summary>
        /// From the module window through the weapon station to the pistol's new project, its
        /// damage raised the given steps (a second call raises it further).
        /// </summary>
        private static void NewPistolProject(int damageSteps)
        {
            if (!UI.IsShowing<MagnumCreateProjectWindow>())
            {
                // The weapon station is the module's second department.
                Click(UI.Get<SpaceshipScreen>().GetComponentsInChildren<MagnumModuleDepartmentPanel>()[1]);
                CloseHints();
                Click(UI.Get<MagnumProjectsWindow>().GetComponentInChildren<MagnumEmptyProjectPanel>());
                Click(Assert.Single(UI.Get<MagnumSelectProjectWindow>().GetComponentsInChildren<MagnumProjectTemplatePanel>()));
            }
            for (int i = 0; i < damageSteps; i++)
            {
                Click(UI.Get<MagnumCreateProjectWindow>().transform.Find("_rangeWeaponLayout/Damage/_upButton/_button"));
            }
        }

        private static void CloseHints()
        {
            while (UI.IsShowing<NarrativeTextScreen>())
            {
                Game.Run("click _okButton", "click _okButton", "frames 2");
            }
        }

        private static void Click(Component target)
        {
            Assert.True(HostInput.Click(target.gameObject), target.name);
            Game.Run("frames 2");
        }
    }
}
