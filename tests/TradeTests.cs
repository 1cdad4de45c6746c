using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace MELLAFEN.Tests
{
    public class TradeTests
    {
        private const string Screen = "UI(Clone)/_screenRoot/FastTradeScreen";

        [Fact]
        public void AtTheStationTheShipSellsWhatTheStationConsumesAndBuysItsGoodsForTheOwnersTradePoints()
        {
            string errors = StartAtPeacefulStation(out Station station, out Faction owner);
            owner.PlayerTradePoints = 20;
            MagnumCargo cargo = Space.Get<MagnumCargo>();
            ItemStorage hold = cargo.ShipCargo.First(s => s.ContainsItem("ration_pack"));
            int holdTab = cargo.ShipCargo.IndexOf(hold) + 1;

            errors += CaptureErrors(() => Game.Run("click UI(Clone)/_screenRoot/SpaceHudScreen/_spaceStationsWindow/_panelsRoot/SpaceStationPanel(Clone)/_button", "frames 2"));
            Assert.Contains("[FastTradeScreen]", Game.Screen());

            // Sell: the hold's goods that the station consumes go to the exchange area and are sold there.
            int sellPrice = TradeSystem.GetItemSellPrice(Space.Get<MagnumProgression>(), owner, station, Space.Get<ItemsPrices>(), "ration_pack");
            int rations = station.InternalStorage.CountItems("ration_pack");
            errors += CaptureErrors(() =>
            {
                ClickTab("_tabsView", holdTab);
                Game.Run($"click {Screen}/_exchangePage/_transferToCargoButton", $"click {Screen}/_exchangePage/_sellButton", "frames 2");
            });
            Assert.False(hold.ContainsItem("ration_pack"));
            Assert.True(hold.ContainsItem("pistol_p9"));
            Assert.True(station.Stash.Empty);
            Assert.Equal(rations + 1, station.InternalStorage.CountItems("ration_pack"));
            Assert.Equal(20 + Mathf.RoundToInt(sellPrice * Space.Get<Difficulty>().Preset.BarterValue), owner.PlayerTradePoints);

            // Buy: the station's cargo tab lists its goods with their price; one board is bought.
            int points = owner.PlayerTradePoints;
            int price = TradeSystem.GetItemBuyPrice(Space.Get<MagnumProgression>(), owner, station, Space.Get<ItemsPrices>(), "circuit_board");
            errors += CaptureErrors(() =>
            {
                ClickTab("_stationTabsView", 2);
                Assert.Contains($"_price: {price}", Game.Screen());
                Game.Run($"click {Screen}/_cargoTradePage/_tradePanelsRoot/StationTradeItemPanel(Clone)/_increaseButton", "frames 2",
                    $"click {Screen}/_cargoTradePage/_buyButton", "frames 2");
            });
            Assert.Equal(points - price, owner.PlayerTradePoints);
            Assert.Equal(1, cargo.ShipCargo.Sum(s => s.CountItems("circuit_board")));
            Assert.Equal(0, station.InternalStorage.CountItems("circuit_board"));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        /// <summary>
        /// Clicks the tab of the given number: the tabs share one name, so the host's click by
        /// name reaches only the first.
        /// </summary>
        private static void ClickTab(string tabsView, int number)
        {
            HostInput.Click(GameObject.Find($"{Screen}/{tabsView}/_tabsRoot").transform.GetChild(number - 1).gameObject);
            Game.Run("frames 2");
        }

        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        /// <summary>
        /// A new game, at the start station with no mission on it: one that the ship visits in peace.
        /// </summary>
        private static string StartAtPeacefulStation(out Station station, out Faction owner)
        {
            UnityEngine.Random.InitState(7);
            Game.Boot();
            string errors = CaptureErrors(() => Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2",
                "click _newSlotButton", "frames 2", "click _startBtn", "frames 2", "frames 900"));
            station = Space.Get<Stations>().Values.First(s => s.SpaceObjectId == Data.Global.StartSpaceObjectId);
            MissionSystem.RemoveMission(Space.Get<Missions>(), station.Id);
            owner = Space.Get<Factions>().Get(station.OwnerFactionId);
            return errors;
        }

        private static string CaptureErrors(Action run)
        {
            TextWriter error = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                run();
            }
            finally
            {
                Console.SetError(error);
            }
            return captured.ToString();
        }
    }
}
