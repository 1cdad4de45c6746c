/*
 * Tests the ways a raid ends: leaving by the shuttle, dying on Hard, winning an Elimination and
 * leaving by the lift, and the gameover command. Each test reaches a raid through helpers of
 * RaidStartTests and MissionRaidTests, or through StartElimination here. It then drives the game's
 * UI with Game.Run inside Game.CaptureErrors and finally requires that no logged error contains
 * "Exception". The Dungeon and Space properties read the current singleton instances, so a null
 * Dungeon afterwards shows that the raid mode has been left.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    public class RaidEndTests
    {
        /// <summary>
        /// Null once the dungeon mode is gone, which each test checks after the raid ends.
        /// </summary>
        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;

        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        [Fact]
        public void LeavingTheStationByTheShuttleBringsTheMercenaryBackWithItsLootForTheCargo()
        {
            string errors = RaidStartTests.StartStationVisit();
            Player player = Dungeon.Creatures.Player;
            Mercenary merc = player.Mercenary;
            // Time at the start of the visit, so the space time after it can be checked against
            // StationVisitAddTimeHours.
            DateTime started = Dungeon.Get<SpaceTime>().Time;
            // What the mercenary picked up on the deck (picking up is the raid inventory's part).
            BasePickupItem loot = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("ration_pack");
            // If the put failed, the cargo count below could not rise by one.
            Assert.True(player.CreatureData.Inventory.BackpackStore.TryPutItem(loot));
            // Single requires exactly one obstacle with a Shuttle and throws otherwise.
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
                // The confirm answered yes, then time for the return to space.
                Game.Run("click _yesButton", "frames 300");
            });

            Assert.Null(Dungeon);
            Assert.NotNull(Space);
            Assert.Contains("[AfterRaidScreen]", Game.Screen());
            Assert.Contains(merc, Space.Get<Mercenaries>().Values);
            Assert.Equal(MercenaryState.None, merc.State);
            // Exact equality: the test expects the visit to advance space time by precisely the
            // configured hours, however many frames the raid ran.
            Assert.Equal(started.AddHours(Data.Global.StationVisitAddTimeHours), Space.Get<SpaceTime>().Time);

            MagnumCargo cargo = Space.Get<MagnumCargo>();
            // Taken before unloading; with 3 rations in cargo, the check below expects 4.
            int rations = CountInCargo(cargo, "ration_pack");
            Game.Run("click _unloadToCargoButton", "frames 2");
            // Unloading empties the loot from the mercenary's backpack into the ship cargo.
            Assert.DoesNotContain(loot, merc.CreatureData.Inventory.BackpackStore.Items);
            Assert.Equal(rations + 1, CountInCargo(cargo, "ration_pack"));
            Game.Run("click _finishButton", "frames 2");
            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void DyingOnAHardRaidLosesTheMercenaryForGoodAndCountsTheDeath()
        {
            string errors = StartElimination("Hard");
            Player player = Dungeon.Creatures.Player;
            Assert.Equal("merc_ranger", player.Mercenary.ProfileId);
            // Read before the death, so the space-side statistic can be checked for exactly one
            // more.
            int deaths = Dungeon.Get<Statistics>().GetStatistic(StatisticType.PlayerDeath);

            errors += Game.CaptureErrors(() =>
            {
                // minDmg and maxDmg are both 500, so the damage is fixed; autoHit and noCrit keep
                // it from missing or critting, which makes the hit reliably lethal.
                DamageHitInfo hit = DamageSystem.CalculateHitInfo(1, 1f, 0f, 0f, new DmgInfo { damage = "blunt", minDmg = 500, maxDmg = 500 }, 1f, 0f, autoHit: true, noCrit: true);
                player.Injure(hit);
                Game.Run("frames 100");
                Assert.Contains("[DeathInRaidScreen]", Game.Screen());
                Assert.Contains(Localization.Get("ui.gameover.reason.ReceiveDamage"), Game.Screen());
                Game.Run("click _continueButton", "frames 300");
            });

            Assert.Null(Dungeon);
            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            // Permanent death: the only mercenary is gone and the boss profile takes its place.
            Assert.Equal(new[] { "merc_boss" }, Space.Get<Mercenaries>().Values.Select(m => m.ProfileId));
            // The death statistic carries from the raid into the space mode.
            Assert.Equal(deaths + 1, Space.Get<Statistics>().GetStatistic(StatisticType.PlayerDeath));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AnEliminationWonAndLeftByTheLiftPaysItsRewardAndReputation()
        {
            string errors = MissionRaidTests.StartMission(ProceduralMissionType.Elimination);
            errors += MissionRaidTests.TakeTheLiftToTheLastStage();
            // Single requires exactly one mission at the station; its reward values are read
            // before the raid ends.
            Mission mission = Dungeon.Get<Missions>().Values.Single(m => m.StationId == "station_hearth_outpost");
            Faction beneficiary = Dungeon.Get<Factions>().Get(mission.BeneficiaryFactionId);
            Assert.True(mission.RemainsRewardPoints > 0 && mission.BeneficiaryReputationDelta > 0);
            // The expected reputation is clamped like the game's own: with 90 reputation, a delta
            // of 20 and a maximum of 100, the test expects 100.
            float reputation = Mathf.Clamp(beneficiary.PlayerReputation + mission.BeneficiaryReputationDelta, Data.Global.MinReputation, Data.Global.MaxReputation);
            // Trade points are expected to add with no clamp.
            int points = beneficiary.PlayerTradePoints + mission.RemainsRewardPoints;
            int completed = Dungeon.Get<Statistics>().GetStatistic(StatisticType.TotalMissionsComplete);

            errors += Game.CaptureErrors(() =>
            {
                // Runs the console command directly through the daemon, without opening the
                // console.
                UI.Get<DevConsole>().Daemon.ExecuteCommand("kill_all");
                // With the targets dead the operation's screen allows the evacuation, and the lift takes the player out.
                Game.Run("frames 10", "click _objectivesButton", "frames 2", "click _evacuationButton", "frames 2");
                Assert.Contains(Localization.Get("mission.evacuation_allowed"), Game.Screen());
                Game.Run("key Escape", "frames 2");
                // The first elevator is used and its interaction is called directly, in place of
                // walking the player to it.
                Dungeon.Get<MapObstacles>().Elevators.First().DoInteraction();
                Game.Run("frames 2", "click _missionExitButton", "frames 100");
                Assert.Contains("[RaidFinishedScreen]", Game.Screen());
                Game.Run("click _continueButton", "frames 300");
                // Messages that open after the raid are closed so the statistics window can be
                // reached.
                MissionRaidTests.CloseMessages();
                Game.Run("frames 300");
                Assert.Contains("[AfterRaidStatisticWindow]", Game.Screen());
                // Then what the mercenary brought back, as after any raid.
                Game.Run("click _proceedButton", "frames 2");
                Assert.Contains("[AfterRaidScreen]", Game.Screen());
                Game.Run("click _finishButton", "frames 2");
            });

            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            // A completed mission is removed from the station.
            Assert.DoesNotContain(Space.Get<Missions>().Values, m => m.StationId == "station_hearth_outpost");
            Faction paid = Space.Get<Factions>().Get(mission.BeneficiaryFactionId);
            Assert.Equal(reputation, paid.PlayerReputation);
            Assert.Equal(points, paid.PlayerTradePoints);
            Assert.Equal(completed + 1, Space.Get<Statistics>().GetStatistic(StatisticType.TotalMissionsComplete));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheGameoverCommandEndsTheGameAndItsScreenLeavesToTheMainMenu()
        {
            string errors = MissionRaidTests.StartMission(ProceduralMissionType.Elimination);
            errors += Game.CaptureErrors(() =>
            {
                // The console's gameover command starts the end sequence, whose dialog is checked
                // next.
                Game.Run("key BackQuote", "frames 2", "type gameover", "key Return", "frames 200");
                Assert.Contains(Localization.Get("ui.dialog.jane_boss_killed"), Game.Screen());
                Game.Run("click _okButton", "frames 2", "click _okButton", "frames 100");
                Assert.Contains("[GameOverScreen]", Game.Screen());
                // The end button fades out over eight seconds.
                Game.Run("click _theEndButton", "frames 600");
            });

            Assert.Null(Dungeon);
            Assert.Null(Space);
            Assert.Contains("[MainMenuScreen]", Game.Screen());
            // The run's save is gone: it cannot be continued.
            Assert.False(new SaveManager().IsSaveExist(0));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        /// <summary>
        /// A new game on the given preset, then an Elimination against the pirates at the start station taken by the first mercenary.
        /// </summary>
        private static string StartElimination(string difficulty)
        {
            Game.Boot();
            return Game.CaptureErrors(() =>
            {
                Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2", "click _newSlotButton", "frames 2");
                // Picks the panel by preset id and calls its handler directly; Single throws
                // unless exactly one panel has that id.
                UI.Get<DifficultyScreen>().GetComponentsInChildren<DifficultyPanel>().Single(p => p.PresetId == difficulty).SwitchButtonClicked();
                Game.Run("click _startBtn", "frames 900");
                MissionRaidTests.CloseMessages();
                Missions missions = Space.Get<Missions>();
                // Missions at the outpost are removed from both lists, so the mission created next
                // is the only one there.
                missions.Values.RemoveAll(m => m.StationId == "station_hearth_outpost");
                missions.Reversed.RemoveAll(m => m.StationId == "station_hearth_outpost");
                Factions factions = Space.Get<Factions>();
                // A new Elimination mission at the outpost, between corp_helix and
                // pirates_redtide.
                MissionSystem.CreateMission(Space.Get<MissionFactory>(), missions, Space.Get<News>(), Space.SpaceTime, Space.Get<TravelMetadata>(),
                    ProceduralMissionType.Elimination, Space.Get<Stations>().Get("station_hearth_outpost"), factions.Get("corp_helix"), factions.Get("pirates_redtide"));
                // Opens the mission, picks the first mercenary panel, sets a class, then starts
                // and confirms the operation.
                Game.Run("click _button", "frames 2", "click _selectMercButton", "frames 2", "click MercenaryPanel(Clone)", "frames 2");
                Game.Run("click _selectClassButton", "frames 2", "click _button", "frames 2", "click _selectClassButton", "frames 2");
                Game.Run("click _startOperationButton", "frames 2", "click _yesButton", "frames 2");
                MissionRaidTests.CloseMessages();
                Game.Run("frames 300");
                MissionRaidTests.CloseMessages();
            });
        }

        private static int CountInCargo(MagnumCargo cargo, string itemId)
        {
            // Adds StackCount across the items of every cargo store, so a stack of 5 counts as 5.
            return cargo.ShipCargo.SelectMany(s => s.Items).Where(i => i.Id == itemId).Sum(i => i.StackCount);
        }
    }
}
