/*
 * Checks trading at stations. Some tests play the fast trade, star map and trade shuttle screens
 * through scripted clicks and keys, while others call the trade, station, mission and price
 * systems directly and compare the numbers they return. StartAtPeacefulStation boots a new game
 * and removes the start station's mission, so a click on that station's panel opens trading
 * instead of a raid. The tests then read and change the world through the SpaceGameMode singleton.
 * ClickTab and ClickIncrease find objects under the fast trade screen's path, so that screen must
 * already be open.
 */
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
        /// <summary>
        /// Scene path of the fast trade screen, used as the prefix when its pages, tabs and buttons
        /// are looked up.
        /// </summary>
        private const string Screen = "UI(Clone)/_screenRoot/FastTradeScreen";

        [Fact]
        public void AtTheStationTheShipSellsWhatTheStationConsumesAndBuysItsGoodsForTheOwnersTradePoints()
        {
            string errors = StartAtPeacefulStation(out Station station, out Faction owner);
            // A known starting balance, so the gain from the sale can be checked exactly.
            owner.PlayerTradePoints = 20;
            // The station makes its first board from its scrap within a day or two of fast time.
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("click _timeX100", "frames 2");
                // 36 frames at 100 game seconds each is 3600 seconds, one game hour, so the loop
                // stops in the first hour a board appears or after 72 hours.
                for (int hour = 0; hour < 72 && station.InternalStorage.CountItems("circuit_board") == 0; hour++)
                {
                    Game.Run("frames 36");
                }
                // The speed goes back to x1 before trading, so the clicks that follow advance
                // little game time.
                Game.Run("click _timeX1", "frames 2");
            });
            // Exactly one board must be there, which the buy step below relies on.
            Assert.Equal(1, station.InternalStorage.CountItems("circuit_board"));
            // A mission that came to the station meanwhile would send the ship to a raid there.
            MissionSystem.RemoveMission(Space.Get<Missions>(), station.Id);
            MagnumCargo cargo = Space.Get<MagnumCargo>();
            ItemStorage hold = cargo.ShipCargo.First(s => s.ContainsItem("ration_pack"));
            // Tab numbers count from one, one tab per cargo storage, hence the index plus one.
            int holdTab = cargo.ShipCargo.IndexOf(hold) + 1;

            // The panel is clicked by its full path under the HUD's station window.
            errors += Game.CaptureErrors(() => Game.Run("click UI(Clone)/_screenRoot/SpaceHudScreen/_spaceStationsWindow/_panelsRoot/SpaceStationPanel(Clone)/_button", "frames 2"));
            Assert.Contains("[FastTradeScreen]", Game.Screen());

            // Sell: the hold's goods that the station consumes go to the exchange area and are sold there.
            int sellPrice = TradeSystem.GetItemSellPrice(Space.Get<MagnumProgression>(), owner, station, Space.Get<ItemsPrices>(), "ration_pack");
            int rations = station.InternalStorage.CountItems("ration_pack");
            errors += Game.CaptureErrors(() =>
            {
                ClickTab("_tabsView", holdTab);
                Game.Run($"click {Screen}/_exchangePage/_transferToCargoButton", $"click {Screen}/_exchangePage/_sellButton", "frames 2");
            });
            // The rations left the hold while the vest stayed, so only goods the station takes
            // were moved.
            Assert.False(hold.ContainsItem("ration_pack"));
            Assert.True(hold.ContainsItem("vest_light"));
            // The sale empties the exchange area, and the station's storage gains exactly one
            // ration.
            Assert.True(station.Stash.Empty);
            Assert.Equal(rations + 1, station.InternalStorage.CountItems("ration_pack"));
            // The gain is the sell price times the difficulty's barter value, rounded with
            // Mathf.RoundToInt, which rounds halves to even; for example, a price of 9 at a value
            // of 0.5 gives 4.5, which rounds to 4.
            Assert.Equal(20 + Mathf.RoundToInt(sellPrice * Space.Get<Difficulty>().Preset.BarterValue), owner.PlayerTradePoints);

            // Buy: the station's cargo tab lists its goods with their price; one board is bought.
            int points = owner.PlayerTradePoints;
            int price = TradeSystem.GetItemBuyPrice(Space.Get<MagnumProgression>(), owner, station, Space.Get<ItemsPrices>(), "circuit_board");
            errors += Game.CaptureErrors(() =>
            {
                // The station side's second tab lists its goods.
                ClickTab("_stationTabsView", 2);
                // The board's panel shows the same price the trade system returns.
                Assert.Contains($"_price: {price}", Game.Screen());
                ClickIncrease("circuit_board");
                Game.Run($"click {Screen}/_cargoTradePage/_buyButton", "frames 2");
            });
            // The board moves from the station's storage into one of the ship's cargo storages,
            // and the price is paid from the owner's points.
            Assert.Equal(points - price, owner.PlayerTradePoints);
            Assert.Equal(1, cargo.ShipCargo.Sum(s => s.CountItems("circuit_board")));
            Assert.Equal(0, station.InternalStorage.CountItems("circuit_board"));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void WhileAMissionStandsTheStationOpensItsRaidAndOnceTheMissionHasExpiredTwoBoardsAreBought()
        {
            // This test keeps the start station's mission, so it boots inline instead of using
            // StartAtPeacefulStation.
            Game.Boot();
            string errors = Game.CaptureErrors(() => Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2",
                "click _newSlotButton", "frames 2", "click _startBtn", "frames 900"));
            Station station = Space.Get<Stations>().Values.First(s => s.SpaceObjectId == Data.Global.StartSpaceObjectId);
            Faction owner = Space.Get<Factions>().Get(station.OwnerFactionId);
            // Missions are looked up by station id, so a null here would mean that the start
            // station has no mission.
            Mission mission = Space.Get<Missions>().Get(station.Id);
            Assert.NotNull(mission);
            // Hovered, the station shows its mission with the time it has left.
            errors += Game.CaptureErrors(() => Assert.Contains(FormatHelper.ToLocalizedDaysAndHours(mission.ExpireTime - Space.SpaceTime.Time),
                Game.Run("hover SpaceStationPanel(Clone)", "frames 2", "screen")));
            // While the mission stands, the panel's button opens the raid preparation instead of
            // trading.
            errors += Game.CaptureErrors(() => Game.Run("click SpaceStationPanel(Clone)/_button", "frames 2"));
            Assert.Contains("[PrepareRaidScreen]", Game.Screen());

            // Back in space the mission runs out; the station has two boards and the owner pays points.
            errors += Game.CaptureErrors(() => Game.Run("click PrepareRaidScreen/_backButton", "frames 2"));
            // Setting the expiry to now makes the mission run out on the next frames.
            mission.ExpireTime = Space.SpaceTime.Time;
            StationSystem.AddItemToStationStorage(Space.Get<Factions>(), station, "circuit_board", 2);
            owner.PlayerTradePoints = 40;
            // The price is read after the points and stock are set, with the same inputs that the
            // purchase will use.
            int price = TradeSystem.GetItemBuyPrice(Space.Get<MagnumProgression>(), owner, station, Space.Get<ItemsPrices>(), "circuit_board");
            errors += Game.CaptureErrors(() =>
            {
                // Two frames let the expiry take effect before the panel is clicked, and the click
                // must then open trading.
                Game.Run("frames 2", "click SpaceStationPanel(Clone)/_button", "frames 2");
                Assert.Contains("[FastTradeScreen]", Game.Screen());
                // The #2 suffix picks the second object of that name, and two clicks on the
                // increase button order two boards.
                Game.Run("click _stationTabsView/_tabsRoot/ItemTab(Clone)#2", "frames 2", "click StationTradeItemPanel(Clone)/_increaseButton#2",
                    "frames 1", "click StationTradeItemPanel(Clone)/_increaseButton#2", "frames 2", "click _cargoTradePage/_buyButton", "frames 2");
            });
            // The expired mission is gone from the station.
            Assert.Null(Space.Get<Missions>().Get(station.Id));
            Assert.Equal(2, Space.Get<MagnumCargo>().ShipCargo.Sum(s => s.CountItems("circuit_board")));
            // 40 minus two board prices: both boards are paid at the single price read above.
            Assert.Equal(40 - 2 * price, owner.PlayerTradePoints);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void BetweenTheVisitAndSellThresholdsTheOwnersStationBartersTheStashForItsGoods()
        {
            // An elimination won against the pirates takes the player's standing with them from -10 to between the thresholds.
            string errors = MissionRaidTests.StartMission(ProceduralMissionType.Elimination);
            errors += MissionRaidTests.TakeTheLiftToTheLastStage();
            errors += Game.CaptureErrors(() =>
            {
                // The typed command is entered between two presses of the backquote key, then the
                // objectives and evacuation buttons are used.
                Game.Run("key BackQuote", "frames 2", "type kill_all", "key Return", "key BackQuote", "frames 10",
                    "click _objectivesButton", "frames 2", "click _evacuationButton", "frames 2", "key Escape", "frames 2");
                // The elevator's interaction is called directly on the first elevator rather than
                // reached by walking.
                SingletonMonoBehaviour<DungeonGameMode>.Instance.Get<MapObstacles>().Elevators.First().DoInteraction();
                Game.Run("frames 2", "click _missionExitButton", "frames 100", "click _continueButton", "frames 300");
                MissionRaidTests.CloseMessages();
                Game.Run("frames 300", "click _proceedButton", "frames 2", "click _finishButton", "frames 2");
            });
            Faction pirates = Space.Get<Factions>().Get("pirates_redtide");
            // Assert.InRange includes both ends, so subtracting one keeps the reputation below the
            // sell threshold while at or above the exchange threshold.
            Assert.InRange(pirates.PlayerReputation, Data.Global.TradeMinReputationToExchange, Data.Global.TradeMinReputationToSell - 1);

            // The ship flies to the pirates' station, with points held before that fall short of its cheapest good.
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("click _starmapButton", "frames 2");
                // The destination is set on the star map screen directly, then departure is
                // clicked.
                UI.Get<StarmapScreen>().SelectDestination("planet_cinder");
                // 1320 frames cover the flight; the console then sets the pirates' points to 20.
                Game.Run("frames 2", "click _departureButton", "frames 1320", "key BackQuote", "frames 2", "type money pirates_redtide 20", "key Return", "key BackQuote", "frames 2");
            });
            Station station = Space.Get<Stations>().Get("station_cinder_den");
            Assert.Equal(pirates.Id, station.OwnerFactionId);
            Assert.Equal(20, pirates.PlayerTradePoints);
            // The 20 points cannot buy even the cheapest good, so goods can only come through the
            // exchange.
            Assert.True(20 < TradeSystem.GetMinItemPriceOnStation(Space.Get<MagnumProgression>(), Space.Get<ItemsPrices>(), pirates, station));
            // A mission that stands at the station would send the ship to a raid there.
            MissionSystem.RemoveMission(Space.Get<Missions>(), station.Id);
            MagnumCargo cargo = Space.Get<MagnumCargo>();
            ItemStorage hold = cargo.ShipCargo.First(s => s.ContainsItem("ration_pack"));
            // Rations at the station and in the hold together; after the exchange all of them must
            // be at the station.
            int rations = station.InternalStorage.CountItems("ration_pack") + hold.CountItems("ration_pack");
            // Goods are the distinct item ids the station holds but does not consume.
            string[] goodsIds = station.InternalStorage.Items.Select(i => i.Id).Where(id => !station.ConsumableItems.ContainsKey(id)).Distinct().ToArray();
            // Recounted on each call, so the totals before and after the exchange can be compared.
            Func<int> goodsAtStation = () => goodsIds.Sum(station.InternalStorage.CountItems);
            Func<int> goodsInCargo = () => cargo.ShipCargo.Sum(c => goodsIds.Sum(c.CountItems));
            int atStation = goodsAtStation(), inCargo = goodsInCargo();

            // Exchange in place of Sell: the stash's rations go to the station, its goods come back for the points the rations bring and the ship takes them.
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("click SpaceStationPanel(Clone)/_button", "frames 2");
                ClickTab("_tabsView", cargo.ShipCargo.IndexOf(hold) + 1);
                Game.Run($"click {Screen}/_exchangePage/_transferToCargoButton", "frames 2");
                // GameObject.Find returns null when no active object has that path, so no Sell
                // button is showing.
                Assert.Null(GameObject.Find($"{Screen}/_exchangePage/_sellButton"));
                Game.Run($"click {Screen}/_exchangePage/_exchangeButton", "frames 2", $"click {Screen}/_exchangePage/_transferFromCargoButton", "frames 2");
            });
            Assert.False(hold.ContainsItem("ration_pack"));
            Assert.Equal(rations, station.InternalStorage.CountItems("ration_pack"));
            Assert.True(station.Stash.Empty);
            // Whatever the station lost in goods the cargo gained, and some goods were traded.
            Assert.True(goodsAtStation() < atStation);
            Assert.Equal(atStation - goodsAtStation(), goodsInCargo() - inCargo);
            // The goods cost more than the rations brought, so the balance falls below the 20 it
            // started with.
            Assert.True(pirates.PlayerTradePoints < 20);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheTradeShuttleTakesCargoByControlClickSellsItAtAnotherOrbitsStationAndBringsBackWhatItGot()
        {
            string errors = StartAtPeacefulStation(out Station station, out Faction owner);
            MagnumProgression progression = Space.Get<MagnumProgression>();
            // The perk gives the ship the trade shuttle department.
            progression.AddPerk("tradeshuttle_department");
            TradeShuttleDepartment shuttle = progression.GetDepartment<TradeShuttleDepartment>();
            MagnumCargo cargo = Space.Get<MagnumCargo>();
            ItemStorage hold = cargo.ShipCargo.First(s => s.ContainsItem("ration_pack"));
            // The shuttle flies to another orbit, whose station takes rations and has a board for sale.
            Station buyer = Space.Get<Stations>().Values.First(s => s.SpaceObjectId != station.SpaceObjectId && s.ConsumableItems.ContainsKey("ration_pack"));
            Faction buyerOwner = Space.Get<Factions>().Get(buyer.OwnerFactionId);
            // One board is put up for sale, so the shuttle has something to bring back.
            StationSystem.AddItemToStationStorage(Space.Get<Factions>(), buyer, "circuit_board", 1);
            // Expected points: the balance, plus one ration's sale value scaled by the barter
            // value and rounded, plus the shuttle's value of items, minus the board's price.
            int points = buyerOwner.PlayerTradePoints + Mathf.RoundToInt(TradeSystem.GetItemSellPrice(progression, buyerOwner, buyer, Space.Get<ItemsPrices>(), "ration_pack") * Space.Get<Difficulty>().Preset.BarterValue)
                + progression.TradeShuttleValueOfItems - TradeSystem.GetItemBuyPrice(progression, buyerOwner, buyer, Space.Get<ItemsPrices>(), "circuit_board");
            int rations = buyer.InternalStorage.CountItems("ration_pack");

            errors += Game.CaptureErrors(() =>
            {
                // The star map, past its hint about the shuttle, to the buyer's orbit; the keypad digit picks the hold's tab.
                Game.Run("click _starmapButton", "frames 2", "click _okButton", "click _okButton", "frames 2");
                // The shuttle's target is selected on the star map screen directly, then the
                // shuttle button opens its screen.
                UI.Get<StarmapScreen>().SelectDestination(buyer.SpaceObjectId);
                Game.Run("frames 2", "click _tradeShuttleButton", "frames 2");
                // The keypad digit is the hold's one-based tab number.
                Game.Run($"key Keypad{cargo.ShipCargo.IndexOf(hold) + 1}", "frames 2");
                // Control-click on the rations: the mouse goes down, then comes up with the key held.
                HostInput.PointerEnter(UI.Get<TradeShuttleScreen>().GetComponentsInChildren<ItemSlot>().First(s => s.Item?.Id == "ration_pack").gameObject);
                Game.Run("key Mouse0", "key LeftControl", "frames 2");
            });
            Assert.False(hold.ContainsItem("ration_pack"));
            Assert.True(shuttle.TradeShuttleStorage.ContainsItem("ration_pack"));

            errors += Game.CaptureErrors(() => Game.Run("click _sendShuttleButton", "frames 2"));
            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            // Sending starts the flight and the trade at once: the shuttle's storage is empty and
            // the buyer already has the ration.
            Assert.True(shuttle.ShuttleInMove && shuttle.TradeShuttleStorage.Empty);
            Assert.Equal(rations + 1, buyer.InternalStorage.CountItems("ration_pack"));
            // The board has left the buyer's storage, and the points match the sum computed before
            // the trip.
            Assert.Equal(0, buyer.InternalStorage.CountItems("circuit_board"));
            Assert.Equal(points, buyerOwner.PlayerTradePoints);

            // An hour later the shuttle is back and unloads the board into the cargo.
            errors += Game.CaptureErrors(() => Game.Run("click _timeX100", "frames 40"));
            Assert.False(shuttle.ShuttleInMove);
            // The result storage is emptied into the ship's cargo on return.
            Assert.True(shuttle.ResultStorage.Empty);
            Assert.Equal(1, cargo.ShipCargo.Sum(s => s.CountItems("circuit_board")));
            // After the trip the shuttle cannot trade again yet.
            Assert.False(shuttle.CanTrade);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheBuyPriceFallsAndTheSellPriceRisesWithTheOwnersReputation()
        {
            StartAtPeacefulStation(out Station station, out Faction owner);
            MagnumProgression progression = Space.Get<MagnumProgression>();
            ItemsPrices prices = Space.Get<ItemsPrices>();

            // A board's base price is 15; the charge is (25 - reputation)%, a discount above 25.
            owner.PlayerReputation = 10;
            // At a reputation of 10 the charge is 15%: 15 x 1.15 = 17.25, which gives 17.
            Assert.Equal(17, TradeSystem.GetItemBuyPrice(progression, owner, station, prices, "circuit_board"));
            owner.PlayerReputation = 75;
            // At 75 the charge is -50%: 15 x 0.5 = 7.5, which gives 8.
            Assert.Equal(8, TradeSystem.GetItemBuyPrice(progression, owner, station, prices, "circuit_board"));

            // A sale pays 1 - 0.5 x (50 - reputation)% of the station's price.
            station.ConsumableItems["ration_pack"] = 10;
            owner.PlayerReputation = 10;
            // At 10 the cut is 0.5 x 40% = 20%: 10 x 0.8 = 8.
            Assert.Equal(8, TradeSystem.GetItemSellPrice(progression, owner, station, prices, "ration_pack"));
            owner.PlayerReputation = 50;
            // At 50 the cut is zero, so the sale pays the full 10.
            Assert.Equal(10, TradeSystem.GetItemSellPrice(progression, owner, station, prices, "ration_pack"));
        }

        [Fact]
        public void AStationPaysMoreForWhatItLacksThanForWhatItHoardsAgainstItsMonthlyNeed()
        {
            StartAtPeacefulStation(out Station station, out Faction owner);
            ItemsPrices prices = Space.Get<ItemsPrices>();
            float need = station.ItemConsumeRatePerMonth["scrap_metal"];
            float basePrice = prices.GetPrice("scrap_metal");

            // Removes as many scrap as the station holds, leaving none.
            station.InternalStorage.RemoveSpecificItem("scrap_metal", (short)station.InternalStorage.CountItems("scrap_metal"));
            StationSystem.RefreshConsumablesPrices(station, prices);
            // With no stock the price is the base price times the no-stock multiplier, rounded up.
            Assert.Equal(Mathf.CeilToInt(basePrice * Data.Global.PriceMultipliersNoStock), station.ConsumableItems["scrap_metal"]);

            // Six months of consumption counts as excess stock.
            StationSystem.AddItemToStationStorage(Space.Get<Factions>(), station, "scrap_metal", (short)(6 * need));
            StationSystem.RefreshConsumablesPrices(station, prices);
            Assert.Equal(Mathf.CeilToInt(basePrice * Data.Global.PriceMultipliersExcessStock), station.ConsumableItems["scrap_metal"]);
            // Excess stock must price below no stock.
            Assert.True(Data.Global.PriceMultipliersExcessStock < Data.Global.PriceMultipliersNoStock);
        }

        [Fact]
        public void ABarterReceiptTakesItsInputsFromTheStationAndWithoutThemTakesLonger()
        {
            StartAtPeacefulStation(out Station station, out Faction owner);
            BarterReceipt boards = Data.BarterReceipts.GetRecord("barter_boards", true);
            // Scrap the barter receipt needs for one order.
            int needed = (int)boards.InputItems.Single(i => i.ItemId == "scrap_metal").Count;
            station.CurrentReceipts.Clear();
            // Only this receipt remains, so each production call can start only its order.
            station.CurrentReceipts.Add(boards.Id);

            station.ItemProduceOrders.Clear();
            station.InternalStorage.RemoveSpecificItem("scrap_metal", (short)station.InternalStorage.CountItems("scrap_metal"));
            // One more than needed, so one scrap is left after the inputs are taken.
            StationSystem.AddItemToStationStorage(Space.Get<Factions>(), station, "scrap_metal", (short)(needed + 1));
            Produce(station);
            Assert.Equal(1, station.InternalStorage.CountItems("scrap_metal"));
            int withInputs = station.ItemProduceOrders.Single(o => o.OrderId == boards.Id).DurationInHours;
            // With its inputs taken, the order lasts its base time rounded to whole hours.
            Assert.Equal(Mathf.RoundToInt(boards.ProduceTimeInHours), withInputs);

            // A second order waits for the first; once it is gone, the next starts with too little scrap.
            Produce(station);
            // While the first order exists, a second call starts no other.
            Assert.Single(station.ItemProduceOrders);
            station.ItemProduceOrders.Clear();
            // With one scrap left, the next order starts without its inputs.
            Produce(station);
            int withoutInputs = station.ItemProduceOrders.Single(o => o.OrderId == boards.Id).DurationInHours;
            // Without inputs the base time is stretched by the production time ratio, then
            // rounded.
            Assert.Equal(Mathf.RoundToInt(boards.ProduceTimeInHours * Data.Global.StationProductionTimeRatio), withoutInputs);
            Assert.True(withoutInputs > withInputs);
        }

        [Fact]
        public void APurchaseTheOwnersPointsDoNotCoverIsRefusedWholeOnTheScreenAndInTheRules()
        {
            string errors = StartAtPeacefulStation(out Station station, out Faction owner);
            // 10 points, fewer than a board costs.
            owner.PlayerTradePoints = 10;
            StationSystem.AddItemToStationStorage(Space.Get<Factions>(), station, "circuit_board", 1);
            int boards = station.InternalStorage.CountItems("circuit_board");
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("click UI(Clone)/_screenRoot/SpaceHudScreen/_spaceStationsWindow/_panelsRoot/SpaceStationPanel(Clone)/_button", "frames 2");
                ClickTab("_stationTabsView", 2);
                ClickIncrease("circuit_board");
            });
            // With too few points the buy button is not interactable.
            Assert.False(GameObject.Find($"{Screen}/_cargoTradePage/_buyButton").GetComponent<CommonButton>().IsInteractable);
            // A click on it anyway must buy nothing.
            errors += Game.CaptureErrors(() => Game.Run($"click {Screen}/_cargoTradePage/_buyButton", "frames 2"));
            Assert.Equal(0, Space.Get<MagnumCargo>().ShipCargo.Sum(s => s.CountItems("circuit_board")));

            // The order maps item ids to counts, one board here.
            var order = new System.Collections.Generic.Dictionary<string, int> { ["circuit_board"] = 1 };
            // The same purchase, made through the trade rules directly, must be refused as a
            // whole.
            var bought = TradeSystem.BuyStationItems(Space.Get<MagnumProgression>(), Space.Get<Factions>(), Space.Get<ItemsPrices>(), Space.Get<Statistics>(), station, order);
            Assert.Empty(bought);
            // Neither the points, nor the station's stock, nor the cargo changed.
            Assert.Equal(10, owner.PlayerTradePoints);
            Assert.Equal(boards, station.InternalStorage.CountItems("circuit_board"));
            Assert.Equal(0, Space.Get<MagnumCargo>().ShipCargo.Sum(s => s.CountItems("circuit_board")));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void EachMonthTheWorldPriceIsTheStationsAverageAndAnOvergrownPriceBringsStock()
        {
            StartAtPeacefulStation(out Station station, out Faction owner);
            Stations stations = Space.Get<Stations>();
            ItemsPrices prices = Space.Get<ItemsPrices>();
            SpaceTickTimers timers = Space.Get<SpaceTickTimers>();
            // A second station that consumes scrap, whose price enters the average.
            Station second = stations.Values.First(s => s != station && s.ConsumableItems.ContainsKey("scrap_metal"));
            foreach (Station other in stations.Values.Where(s => s != station))
            {
                // Other stations stop consuming rations and, apart from the second station, scrap,
                // so the averages read only the prices set below.
                other.ConsumableItems.Remove("ration_pack");
                if (other != second)
                {
                    other.ConsumableItems.Remove("scrap_metal");
                }
            }
            // Scrap at 2 and 4 averages to 3, not over 1.5 x 2; rations at 30 are over 1.5 x 10.
            station.ConsumableItems["scrap_metal"] = 2;
            second.ConsumableItems["scrap_metal"] = 4;
            station.ConsumableItems["ration_pack"] = 30;
            int scrap = station.InternalStorage.CountItems("scrap_metal");
            int rations = station.InternalStorage.CountItems("ration_pack");

            // Making the monthly update due now; the system is then called directly.
            timers.UpdateWorldPrices = Space.SpaceTime.Time;
            WorldPricesSystem.Update(stations, Space.Get<Factions>(), prices, Space.SpaceTime, timers);

            // (2 + 4) / 2 = 3; the new world price is the average of the stations' prices.
            Assert.Equal(3f, prices.Prices["scrap_metal"]);
            // Rations are priced only at this station, so their world price is its 30.
            Assert.Equal(30f, prices.Prices["ration_pack"]);
            // Scrap's average is not overgrown, so its stock is unchanged.
            Assert.Equal(scrap, station.InternalStorage.CountItems("scrap_metal"));
            // The overgrown ration price adds the bonus items to the station's stock.
            Assert.Equal(rations + Data.Global.WorldPriceOvergrowthBonusItems, station.InternalStorage.CountItems("ration_pack"));
            // The next update is scheduled later than now.
            Assert.True(timers.UpdateWorldPrices > Space.SpaceTime.Time);
        }

        private static void Produce(Station station)
        {
            // One production pass for the station, with a factor of 1 and the rest from the
            // current world.
            StationSystem.ProduceItems(Space.Get<PopulationDebugData>(), Space.Get<Factions>(), Space.Get<ItemsPrices>(),
                Space.Get<MagnumProgression>(), Space.SpaceTime, station, 1f);
        }

        /// <summary>
        /// Clicks the tab of the given number: the tabs share one name, so the host's click by
        /// name reaches only the first.
        /// </summary>
        private static void ClickTab(string tabsView, int number)
        {
            // Tab numbers count from one, so number 1 is child 0 of the tabs root.
            HostInput.Click(GameObject.Find($"{Screen}/{tabsView}/_tabsRoot").transform.GetChild(number - 1).gameObject);
            Game.Run("frames 2");
        }

        private static void ClickIncrease(string itemId)
        {
            StationTradeItemPanel panel = GameObject.Find($"{Screen}/_cargoTradePage/_tradePanelsRoot")
                .GetComponentsInChildren<StationTradeItemPanel>().Single(p => p.ItemId == itemId);
            HostInput.Click(panel.transform.Find("_increaseButton").gameObject);
            Game.Run("frames 2");
        }

        /// <summary>
        /// Evaluated on every access, so it reads the instance that exists after each test's own
        /// boot.
        /// </summary>
        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        /// <summary>
        /// A new game, at the start station with no mission on it: one that the ship visits in peace.
        /// </summary>
        private static string StartAtPeacefulStation(out Station station, out Faction owner)
        {
            Game.Boot();
            string errors = Game.CaptureErrors(() => Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2",
                "click _newSlotButton", "frames 2", "click _startBtn", "frames 2", "frames 900"));
            // The station in the orbit where a new game starts.
            station = Space.Get<Stations>().Values.First(s => s.SpaceObjectId == Data.Global.StartSpaceObjectId);
            // The mission is removed, so a click on the panel opens trading and not a raid
            // preparation.
            MissionSystem.RemoveMission(Space.Get<Missions>(), station.Id);
            owner = Space.Get<Factions>().Get(station.OwnerFactionId);
            return errors;
        }
    }
}
