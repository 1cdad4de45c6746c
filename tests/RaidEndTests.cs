using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    public class RaidEndTests
    {
        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;

        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        [Fact]
        public void LeavingTheStationByTheShuttleBringsTheMercenaryBackWithItsLootForTheCargo()
        {
            string errors = RaidStartTests.StartStationVisit();
            Player player = Dungeon.Creatures.Player;
            Mercenary merc = player.Mercenary;
            DateTime started = Dungeon.Get<SpaceTime>().Time;
            // What the mercenary picked up on the deck (picking up is the raid inventory's part).
            BasePickupItem loot = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("ration_pack");
            Assert.True(player.CreatureData.Inventory.BackpackStore.TryPutItem(loot));
            MapObstacle shuttle = Dungeon.MapObstacles.Obstacles.Single(o => o.HasComponent<Shuttle>());

            errors += Game.CaptureErrors(() =>
            {
                // A click on the shuttle next to the mercenary interacts with it.
                Dungeon.Get<PlayerCommandQueue>().Add(new InteractObjCommand(shuttle));
                Game.Run("frames 2");
                Assert.Contains("[ShuttleWindow]", Game.Screen());
                // Items left on the deck's floor ask first.
                Game.Run("click _missionExitButton", "frames 2");
                Assert.Contains("[ConfirmDialogWindow]", Game.Screen());
                Game.Run("click _yesButton", "frames 300");
            });

            Assert.Null(Dungeon);
            Assert.NotNull(Space);
            Assert.Contains("[AfterRaidScreen]", Game.Screen());
            Assert.Contains(merc, Space.Get<Mercenaries>().Values);
            Assert.Equal(MercenaryState.None, merc.State);
            Assert.Equal(started.AddHours(Data.Global.StationVisitAddTimeHours), Space.Get<SpaceTime>().Time);

            MagnumCargo cargo = Space.Get<MagnumCargo>();
            int rations = CountInCargo(cargo, "ration_pack");
            Game.Run("click _unloadToCargoButton", "frames 2");
            Assert.DoesNotContain(loot, merc.CreatureData.Inventory.BackpackStore.Items);
            Assert.Equal(rations + 1, CountInCargo(cargo, "ration_pack"));
            Game.Run("click _finishButton", "frames 2");
            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
        }

        private static int CountInCargo(MagnumCargo cargo, string itemId)
        {
            return cargo.ShipCargo.SelectMany(s => s.Items).Where(i => i.Id == itemId).Sum(i => i.StackCount);
        }
    }
}
