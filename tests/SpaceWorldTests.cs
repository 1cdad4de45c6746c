/*
 * Drives the game through a host harness to check the space mode. Each test boots a new game with
 * StartNewGame and then works on it in one of two ways. Some tests play scripted input commands
 * and read the rendered screen text. Others call the station, shipping, price and event systems
 * directly on the running world's state. The world is reached through the SpaceGameMode singleton,
 * so each test depends on its own boot having reached space first. Errors logged during scripted
 * runs are gathered as strings, and several tests assert that none of them is an exception.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MELLAFEN.Tests
{
    public class SpaceWorldTests
    {
        /// <summary>
        /// Evaluated on every access rather than stored, so each test reads the singleton instance
        /// that exists after its own boot.
        /// </summary>
        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        [Fact]
        public void TheStationPanelsTooltipShowsTheStationsStatusWhileThePointerIsOverIt()
        {
            // The boot's logged errors start the string, so the final assertion covers the whole
            // test and not only the hover.
            string errors = StartNewGame();
            // The station in the orbit where a new game starts; the status below is computed from
            // this same object.
            Station station = Space.Get<Stations>().Values.First(s => s.SpaceObjectId == Data.Global.StartSpaceObjectId);
            // The start station has two missions: its tooltip shows theirs, each with its difficulty in skulls.
            errors += Game.CaptureErrors(() => Game.Run("hover SpaceStationPanel(Clone)", "frames 2"));
            // Tooltip properties appear in the screen dump as name and value lines, so finding the
            // localized difficulty label shows that mission entries are listed.
            Assert.Contains($"Name: {Localization.Get("ui.property.MissionDifficulty")}", Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
            // Pointing at 1900,1000, away from the panel, ends the hover so the next hover opens
            // the tooltip afresh.
            Game.Run("point 1900 1000");
            // With none, the station's own.
            Space.Get<Missions>().Values.RemoveAll(m => m.StationId == station.Id);
            // The status is computed after the missions are removed, from the live missions,
            // factions and time, so the expected text follows whatever state the station is in
            // rather than a fixed value.
            StationStatus status = StationSystem.GetStationStatus(Space.Get<Missions>(), Space.Get<Factions>(), Space.SpaceTime, station);

            Game.Run("hover SpaceStationPanel(Clone)");
            // The localization key is built from the status enum value's name appended to the
            // station.status prefix.
            Assert.Contains($"Value: {Localization.Get("station.status." + status)}", Game.Screen());
            Game.Run("point 1900 1000");
            // The tooltip's marker must be gone from the screen dump once the pointer has left the
            // panel.
            Assert.DoesNotContain("[PropertiesTooltip]", Game.Screen());
        }

        [Fact]
        public void TheFactionWindowsDiplomacyPanelOpensTheDiplomacyTooltip()
        {
            string errors = StartNewGame();
            // The HUD's news line opens the factions screen; a faction's panel opens its window.
            errors += Game.CaptureErrors(() => Game.Run("click _newsLineButton", "frames 2", "click FactionPanel(Clone)/_button", "frames 2",
                "hover _diplomacyStatPanel", "frames 2"));
            // One capture of the screen is checked for the window marker and both tooltip texts.
            string screen = Game.Screen();
            Assert.Contains("[FactionWindow]", screen);
            Assert.Contains(Localization.Get("ui.label.faction_diplomacy_shortdesc"), screen);
            Assert.Contains(Localization.Get("ui.label.no_information"), screen);
            // Closed and opened again, the window's panel opens its tooltip again.
            errors += Game.CaptureErrors(() => Game.Run("click _closeButton", "frames 2", "click FactionPanel(Clone)/_button", "frames 2",
                "hover _diplomacyStatPanel", "frames 2"));
            // Only the short description is checked the second time; it shows the tooltip opened
            // again after the window was rebuilt.
            Assert.Contains(Localization.Get("ui.label.faction_diplomacy_shortdesc"), Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AtTheFastestSpeedDaysPassAndTheStationsFactionsAndNewsOfTheWorldMove()
        {
            string errors = StartNewGame();
            Stations stations = Space.Get<Stations>();
            // ToArray takes a snapshot now; xUnit compares the two arrays element by element, so
            // any single station whose population changed makes them differ.
            int[] population = stations.Values.Select(s => s.Population).ToArray();
            DateTime start = Space.SpaceTime.Time;

            errors += Game.CaptureErrors(() => Game.Run("click _timeX100", "frames 2"));
            string screen = Game.Screen();
            // The HUD label must read x100 before the long run, or the frame count below would
            // cover far less game time.
            Assert.True(screen.Contains("_timeModeLabel: x100"), screen);
            // A hundred game seconds a frame: ten days.
            errors += Game.CaptureErrors(() => Game.Run("frames 8640"));

            // 8640 frames at 100 game seconds each is 864,000 seconds, exactly ten days, hence the
            // greater-or-equal check.
            Assert.True(Space.SpaceTime.Time - start >= TimeSpan.FromDays(10));
            Assert.NotEqual(population, stations.Values.Select(s => s.Population).ToArray());
            // New missions must exist in the world after ten days.
            Assert.NotEmpty(Space.Get<Missions>().Values);
            // A locked faction, not yet in the world, takes no strategy.
            Factions factions = Space.Get<Factions>();
            Assert.All(factions.Values.Where(factions.IsEnabledFaction), f => Assert.NotEmpty(f.CurrentStrategy));
            // Each news item of the world shows as an icon on the HUD's news line.
            News news = Space.Get<News>();
            Assert.NotEmpty(news.Values);
            // GetComponentsInChildren skips inactive children by default, so only active icons
            // count, and they must match the news list one for one.
            Assert.Equal(news.Values.Count, UI.Get<SpaceHudScreen>().Newsline.GetComponentsInChildren<NewsIcon>().Length);
            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AStationTakesTheInputsOfItsRecipesWhenItStartsThemAndStoresTheOutputsWhenTheyAreDone()
        {
            StartNewGame();
            Station station = Space.Get<Stations>().Get("station_hearth_outpost");
            // Storage and both order lists are emptied, so only the scrap added below and the
            // orders started below can change the counts.
            station.InternalStorage.RemoveAllItems();
            station.ItemProduceOrders.Clear();
            station.PopulationProduceOrders.Clear();
            StationSystem.AddItemToStationStorage(Space.Get<Factions>(), station, "scrap_metal", 10);
            // The power before the update; it must grow by exactly one gain below.
            int power = station.GainedPower;

            // Boards take 3 scrap and rations 2.
            StationSystem.ProduceItems(Space.Get<PopulationDebugData>(), Space.Get<Factions>(), Space.Get<ItemsPrices>(),
                Space.Get<MagnumProgression>(), Space.SpaceTime, station, 1f);
            // 10 - 3 - 2 = 5: both recipes took their inputs when they started.
            Assert.Equal(5, station.InternalStorage.CountItems("scrap_metal"));
            // No board yet, because outputs are stored only when an order completes.
            Assert.Equal(0, station.InternalStorage.CountItems("circuit_board"));

            // A day later both are done; no other tick of the station or its faction is due.
            Space.SpaceTime.Time = Space.SpaceTime.Time.AddHours(24);
            // Each of these last-tick times is set to now, so the population, production, shipping
            // and random-item ticks are not due and only order completion changes the storage.
            station.LastPopulationProduceTime = station.LastProduceTickTime = station.LastShippingTickTime =
                station.LastReplaceRandomItemTickTime = Space.SpaceTime.Time;
            foreach (Faction faction in Space.Get<Factions>().Values)
            {
                // The same is done for every faction's defense bonus tick, so the faction side of
                // the update stays idle too.
                faction.StratProgData.LastDefenseBonusGainTime = Space.SpaceTime.Time;
            }
            RunStationUpdate();
            Assert.Empty(station.ItemProduceOrders);
            Assert.Equal(1, station.InternalStorage.CountItems("circuit_board"));
            Assert.Equal(1, station.InternalStorage.CountItems("ration_pack"));
            // One update adds one power gain, computed from the station and the difficulty.
            Assert.Equal(power + StationSystem.GetStationPowerGain(station, Space.Get<Difficulty>()), station.GainedPower);
        }

        [Fact]
        public void TheMonthlyWorldPriceFallsForWhatStationsHoldInExcessAndRisesForWhatTheyLack()
        {
            StartNewGame();
            ItemsPrices prices = Space.Get<ItemsPrices>();
            // Both prices are read before the stock changes, so they serve as the baseline for the
            // comparisons after the update.
            float scrap = prices.GetPrice("scrap_metal");
            float rations = prices.GetPrice("ration_pack");
            foreach (Station station in Space.Get<Stations>().Values)
            {
                station.InternalStorage.RemoveAllItems();
                // Every station gets six months of its own scrap consumption, cast to short as the
                // storage call takes, and is left with no rations.
                StationSystem.AddItemToStationStorage(Space.Get<Factions>(), station, "scrap_metal",
                    (short)(6 * station.ItemConsumeRatePerMonth["scrap_metal"]));
                // Each station's consumable prices are refreshed from the new stock before the
                // world update reads them.
                StationSystem.RefreshConsumablesPrices(station, prices);
            }

            // Setting the update timer to now makes the monthly update due; one frame of the game
            // loop runs it.
            Space.Get<SpaceTickTimers>().UpdateWorldPrices = Space.SpaceTime.Time;
            Game.Run("frames 1");

            Assert.True(prices.GetPrice("scrap_metal") < scrap);
            Assert.True(prices.GetPrice("ration_pack") > rations);
            // After running, the update is scheduled one calendar month past the current date.
            Assert.Equal(Space.SpaceTime.Time.Date.AddMonths(1), Space.Get<SpaceTickTimers>().UpdateWorldPrices.Date);
        }

        [Fact]
        public void AShipmentGoesOnlyToATradePartnerOfTheAllianceAndArrivesAfterTheTravelTimeBetweenThem()
        {
            StartNewGame();
            Stations stations = Space.Get<Stations>();
            Shippings shippings = Space.Get<Shippings>();
            // Existing shipments and per-station counts are cleared, so only this test's shipment
            // exists and the mine's count starts from none.
            shippings.Values.Clear();
            shippings.StationShippingCounts.Clear();
            Station mine = stations.Get("station_pale_mine");
            Station den = stations.Get("station_cinder_den");
            Station outpost = stations.Get("station_hearth_outpost");
            foreach (Station station in new[] { mine, den })
            {
                station.InternalStorage.RemoveAllItems();
                // 200 scrap gives both stations goods to ship whatever their own needs are.
                StationSystem.AddItemToStationStorage(Space.Get<Factions>(), station, "scrap_metal", 200);
            }
            int before = outpost.InternalStorage.CountItems("scrap_metal");

            // The pirates' alliance trades with no one; the mine's alliance trades with the outpost's faction.
            TryToShip(den);
            Assert.Empty(shippings.Values);
            TryToShip(mine);
            // Assert.Single also returns the one shipment for the checks that follow.
            Shipping shipping = Assert.Single(shippings.Values);
            Assert.Equal(outpost.Id, shipping.DeliveryStationId);
            // The expected arrival is computed from the same travel metadata and space objects
            // that the shipping system receives.
            double hours = TravelSystem.GetTravelHoursBetweenPoints(Space.TravelMetadata, Space.Get<SpaceObjects>(), mine.SpaceObjectId, outpost.SpaceObjectId);
            Assert.True(hours > 0);
            Assert.Equal(Space.SpaceTime.Time.AddHours(hours), shipping.DeliveryDate);
            // The total stack count shipped, used to check the outpost's storage after delivery.
            int sent = shipping.Items.Sum(i => i.StackCount);

            // One minute before the delivery date the shipment must still be in transit.
            Space.SpaceTime.Time = shipping.DeliveryDate.AddMinutes(-1);
            ShippingSystem.Update(stations, Space.Get<Factions>(), shippings, Space.Get<ItemsPrices>(), Space.SpaceTime);
            Assert.Single(shippings.Values);

            Space.SpaceTime.Time = shipping.DeliveryDate;
            // At the delivery date itself the update delivers, removes the shipment and lowers the
            // mine's count.
            ShippingSystem.Update(stations, Space.Get<Factions>(), shippings, Space.Get<ItemsPrices>(), Space.SpaceTime);
            Assert.Empty(shippings.Values);
            Assert.Equal(0, shippings.StationShippingCounts[mine.Id]);
            // Everything sent is added on top of what the outpost held before.
            Assert.Equal(before + sent, outpost.InternalStorage.CountItems("scrap_metal"));
        }

        [Fact]
        public void AFactionsGiftComesOnlyInOrbitOfOneOfItsStationsAndOnlyWithinItsReputationRange()
        {
            StartNewGame();
            Stations stations = Space.Get<Stations>();
            Factions factions = Space.Get<Factions>();
            TravelMetadata travel = Space.TravelMetadata;
            // Each call rolls one orbit event at the ship's current orbit and returns its id, an
            // empty string when none comes; roll(n) gathers n rolls.
            Func<int, string[]> roll = n => Enumerable.Range(0, n).Select(_ => IngameEventSystem.RandomizeOrbitEvent(stations, factions, travel)).ToArray();

            // The player starts below the gift's reputation range.
            Assert.All(roll(200), Assert.Empty);
            // In range, at the faction's station, the gift's chance is a tenth: in two hundred orbits it comes.
            factions.Get("corp_helix").PlayerReputation = 30;
            // At one chance in ten, 200 rolls with no gift have probability 0.9^200, about 7e-10.
            Assert.Contains("ev_corp_gift", roll(200));
            // The ship's orbit is moved, and at this orbit the gift must never come even with the
            // reputation in range.
            travel.CurrentSpaceObject = "planet_cinder";
            Assert.All(roll(200), Assert.Empty);
        }

        private static void TryToShip(Station station)
        {
            // One shipping attempt from the given station, with every dependency taken from the
            // current world.
            ShippingSystem.TryToShipItems(Space.Get<Stations>(), Space.TravelMetadata, Space.Get<Shippings>(), Space.Get<ItemsPrices>(),
                Space.SpaceTime, Space.Get<FactionCachedData>(), station, Space.Get<SpaceObjects>());
        }

        private static void RunStationUpdate()
        {
            // One full station update, with every dependency taken from the current world.
            StationSystem.Update(Space.Get<Stations>(), Space.Get<Shippings>(), Space.Get<ItemsPrices>(), Space.Get<MagnumProgression>(),
                Space.SpaceTime, Space.TravelMetadata, Space.Get<PopulationDebugData>(), Space.Get<Factions>(),
                Space.Get<FactionCachedData>(), Space.Get<SpaceObjects>(), Space.Get<Difficulty>());
        }

        /// <summary>
        /// Boots and starts a new game with the first preset, through the intro to the space mode.
        /// Returns what the game logged as errors on the way.
        /// </summary>
        internal static string StartNewGame()
        {
            Game.Boot();
            // Space dismisses the first screen and OK closes the disclaimer; a new slot is then
            // started, and 900 frames let the intro play into the space mode.
            return Game.CaptureErrors(() => Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2",
                "click _newSlotButton", "frames 2", "click _startBtn", "frames 2", "frames 900"));
        }
    }
}
