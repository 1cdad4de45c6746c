using System;
using System.IO;
using System.Linq;
using UnityEngine.EventSystems;
using Xunit;

namespace MELLAFEN.Tests
{
    public class MissionRaidTests
    {
        private const string StationId = "station_hearth_outpost";

        [Fact]
        public void AnEliminationTakenInThePreparationRunsItsStagesAndTheLiftLeadsToTheTargets()
        {
            string errors = StartMission(ProceduralMissionType.Elimination);
            Assert.Contains("[DungeonHudScreen]", Game.Screen());
            RaidMetadata raid = Dungeon.Get<RaidMetadata>();
            Assert.Equal(RaidType.ProcMission, raid.RaidType);
            Assert.Equal("stage1", Dungeon.Get<LocationMetadata>().LocationCustomId);
            Assert.Single(Dungeon.Get<MapObstacles>().Elevators);
            Assert.Contains(Localization.Get("mission.Corp_Pirates_Elimination1.objective0"), Game.Run("click _objectivesButton", "frames 2", "screen"));
            Game.Run("key Escape", "frames 2");

            errors += TakeTheLiftToTheLastStage();
            Assert.Contains("[DungeonHudScreen]", Game.Screen());
            Assert.Equal("stage2", Dungeon.Get<LocationMetadata>().LocationCustomId);
            int required = int.Parse(raid.WinCondition.WinConditionParameters[1]);
            Assert.True(Dungeon.Get<Creatures>().Monsters.Count(m => m.CreatureData.MobClassId == raid.WinCondition.WinConditionParameters[0]) >= required);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void KillingTheTargetsOnTheLastStagePassesTheElimination()
        {
            StartMission(ProceduralMissionType.Elimination);
            TakeTheLiftToTheLastStage();
            MissionWinCondition win = Dungeon.Get<RaidMetadata>().WinCondition;
            Assert.Equal(0, win.Counter);
            Assert.False(win.WinConditionsPassed);

            string reply = UI.Get<DevConsole>().Daemon.ExecuteCommand("kill_all");
            Game.Run("frames 10");

            Assert.Equal("done!", reply);
            Assert.Equal(int.Parse(win.WinConditionParameters[1]), win.Counter);
            Assert.True(win.WinConditionsPassed);
        }

        [Fact]
        public void ASabotageStageHoldsTheGeneratorsAndEachOneDestroyedCounts()
        {
            StartMission(ProceduralMissionType.Sabotage);
            MissionWinCondition win = Dungeon.Get<RaidMetadata>().WinCondition;
            Assert.Equal("generator", win.WinConditionParameters[0]);
            Assert.All(win.StageCounters.Values, v => Assert.Equal(-1, v));
            var generators = Dungeon.Get<MapObstacles>().Obstacles.Where(o => o.ObjectiveObstacle?.ObjectiveId == "generator").ToList();
            Assert.NotEmpty(generators);
            Assert.Equal(generators.Count, Dungeon.Get<MapObstacles>().Objectives.Count);

            var hit = new DamageHitInfo { finalDmg = 1000 };
            generators[0].Injure(hit, out bool removed, CellPosition.Zero);
            Game.Run("frames 2");

            Assert.True(removed);
            Assert.Equal(1, win.Counter);
            Assert.Equal(win.WinConditionParameters[1] == "1", win.WinConditionsPassed);
        }

        [Fact]
        public void ADefenseIsTheStationsDefenseMapWhereWavesComeAndItIsWonWhenTheyAreGone()
        {
            StartMission(ProceduralMissionType.Defense);
            Assert.Contains("[DungeonHudScreen]", Game.Screen());
            Assert.Empty(Dungeon.Get<MapObstacles>().Elevators);
            MissionDefenseWavesSpawner spawner = Dungeon.Get<MapObstacles>().Get<MissionDefenseWavesSpawner>().GetComponent<MissionDefenseWavesSpawner>();
            MissionWinCondition win = Dungeon.Get<RaidMetadata>().WinCondition;
            Creatures creatures = Dungeon.Get<Creatures>();
            int before = creatures.Monsters.Count;

            // The first wave comes on the fifth round.
            for (int i = 0; i < 5; i++)
            {
                spawner.ProcessTick();
            }
            Assert.True(creatures.Monsters.Count > before);

            // After the last round the defence holds only once no attacker is left.
            while (spawner.TurnsPassed < 80)
            {
                spawner.ProcessTick();
            }
            Assert.True(spawner.SurvivorsCount > 0);
            Assert.False(win.WinConditionsPassed);
            UI.Get<DevConsole>().Daemon.ExecuteCommand("kill_all");
            Game.Run("frames 10");
            spawner.ProcessTick();
            Assert.True(win.WinConditionsPassed);
        }

        /// <summary>
        /// A new game whose helix reputation brings the spark story mission, then the trip to the Veil station, whose
        /// panel opens; saved and loaded again on the way when asked.
        /// </summary>
        private static void ToTheVeilStation(bool saveAndLoad)
        {
            Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2", "click _newSlotButton", "frames 2", "click _startBtn", "frames 900");
            CloseMessages();
            // The reputation that three finished missions give; its strategy brings the story mission.
            Game.Run("key BackQuote", "frames 2", "type reputation corp_helix 60", "key Return", "key BackQuote", "frames 10");
            CloseMessages();
            if (saveAndLoad)
            {
                // Saved and loaded again while the story mission waits at its station.
                Game.Run("key Escape", "frames 2", "click _toMainMenuBtn", "frames 120", "click NewGame", "frames 2", "click _loadSlotButton", "frames 120");
            }
            Game.Run("click _starmapButton", "frames 2", "click StarmapSpaceObjectPanel(Clone)/_button#3", "frames 2", "click _departureButton", "frames 1500");
            Assert.Contains("Veil station", Game.Run("click SpaceStationPanel(Clone)/_button#2", "frames 2", "screen"));
        }

        [Fact]
        public void TheSparkStoryRaidGoesFromTheChipTerminalByItsLiftsToTheReactorAndEndsTheStory()
        {
            Game.Boot();
            string errors = Game.CaptureErrors(() =>
            {
                ToTheVeilStation(saveAndLoad: true);
                StartTheRaid();
            });
            RaidMetadata raid = Dungeon.Get<RaidMetadata>();
            Assert.Equal(RaidType.StoryMission, raid.RaidType);
            Assert.Equal("HackTerminal", raid.CustomStage);
            SeeTheSparkObjective(0);

            // The chip from the floor goes into the terminal; the Commune speaks and the lifts open.
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("cell 4 7", "key Mouse0", "frames 120");
                CtrlClick("data_chip");
                Game.Run("key Escape", "frames 2", "cell 8 10", "key Mouse0", "frames 200");
                CtrlClick("data_chip");
                // The caption sets its first letter apart: the rest of the Commune's name.
                Assert.Contains(Localization.Get("faction.AnCom.name").ToUpper().Substring(1), Game.Run("frames 10", "screen"));
                CloseMessages();
            });
            Assert.Equal("FindReactor", raid.CustomStage);
            SeeTheSparkObjective(1);
            foreach (var (x, stage) in new[] { (16, "stage2"), (6, "stage3"), (6, "stage4") })
            {
                errors += Game.CaptureErrors(() =>
                {
                    Game.Run($"cell {x} 7", "key Mouse0", "frames 400", "click ElevatorFloorPanel(Clone)/_button#2", "frames 300");
                    CloseMessages();
                });
                Assert.Equal(stage, Dungeon.Get<LocationMetadata>().LocationCustomId);
            }

            // The reactor's terminal starts the defence: three waves come, each killed from the console, and after the last the story ends.
            int waves = 0;
            errors += Game.CaptureErrors(() =>
            {
                Game.Run("cell 8 7", "key Mouse0", "frames 300");
                CloseMessages();
                Assert.Equal("DefendReactor", raid.CustomStage);
                SeeTheSparkObjective(2);
                for (int i = 0; i < 200 && Dungeon != null; i++)
                {
                    Game.Run("key Space", "frames 15");
                    CloseMessages();
                    if (Dungeon != null && Dungeon.Get<Creatures>().Monsters.Count > 0)
                    {
                        waves++;
                        Game.Run("key BackQuote", "frames 2", "type kill_all", "key Return", "key BackQuote", "frames 10");
                    }
                }
            });
            Assert.Equal(3, waves);
            Assert.Null(Dungeon);
            Assert.True(Space.Get<StoryTriggers>().IsPassed("fromSparkToFlame_completed"));
            Assert.Null(Space.Get<Stations>().Get("HISUnveiled", false));
            Assert.DoesNotContain(Space.Get<Missions>().Values, m => m.StoryId == "FromSparkToFlame");
            // The corporation's next step brings the sinkhole story, to the pirates' den.
            errors += Game.CaptureErrors(() => Game.Run("frames 10"));
            Assert.Equal("station_cinder_den", Assert.Single(Space.Get<Missions>().Values, m => m.StoryId == "SinkholePeaceVisit").StationId);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheSparkStoryMissionStartedWhileStillBlockedHasJaneSayWhyAndLeavesThePlayerOnTheSpaceMap()
        {
            Game.Boot();
            string errors = Game.CaptureErrors(() =>
            {
                ToTheVeilStation(saveAndLoad: false);
                // Blocked as its preparation leaves it while the power is not enough.
                Space.Get<Missions>().Values.Single(m => m.StoryId == "FromSparkToFlame").IsBlocked = true;
                Game.Run("click _selectMercButton", "frames 2", "click MercenaryPanel(Clone)", "frames 2");
                Game.Run("click _selectClassButton", "frames 2", "click _button", "frames 2", "click _selectClassButton", "frames 2");
                Game.Run("click _startOperationButton", "frames 2", "click _yesButton", "frames 2");
                // The briefing's message (the first press shows the whole text, the second closes it), then Jane's
                // word that the power is not enough yet.
                Game.Run("click _okButton", "frames 2", "click _okButton", "frames 2");
                Assert.Contains(Localization.Get("ui.dialog.sparktoflame_jane_no_power_msg"), Game.Run("frames 10", "screen"));
                CloseMessages();
            });
            string screen = Game.Run("frames 10", "screen");
            Assert.Contains("[SpaceHudScreen]", screen);
            Assert.DoesNotContain("[BriefingScreen]", screen);
            Assert.Contains("[EscScreen]", Game.Run("key Escape", "frames 2", "screen"));
            Assert.Null(Dungeon);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        /// <summary>The Operation window shows the spark story's objective for its stage in words, not as its key.</summary>
        private static void SeeTheSparkObjective(int n)
        {
            string screen = Game.Run("click _objectivesButton", "screen");
            Game.Run("key Escape");
            Assert.DoesNotContain("mission.FromSparkToFlame.objective", screen);
            Assert.Contains(Localization.Get($"mission.FromSparkToFlame.objective{n}"), screen);
        }

        /// <summary>With the left control held, a click on the inventory slot that shows the item moves it to the other side.</summary>
        private static void CtrlClick(string itemId)
        {
            int n = 1;
            while (MELLAFEN.Host.HostConsole.Find($"ItemSlot(Clone)#{n}").GetComponent<ItemSlot>().Item?.Id != itemId)
            {
                n++;
            }
            Game.Run($"hover ItemSlot(Clone)#{n}", "press LeftControl", "key Mouse0", "frames 2", "release LeftControl");
        }

        private static DungeonGameMode Dungeon => SingletonMonoBehaviour<DungeonGameMode>.Instance;
        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        /// <summary>
        /// A new game to the space HUD; the corporation then gives a mission of this kind against the
        /// pirates at the start station, and the first mercenary, with the first class and no gear,
        /// takes it from the station's raid preparation through the briefing into its first stage.
        /// Returns what the game logged as errors on the way.
        /// </summary>
        internal static string StartMission(ProceduralMissionType type)
        {
            Game.Boot();
            return Game.CaptureErrors(() =>
            {
                Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2", "click _newSlotButton", "frames 2", "click _startBtn", "frames 900");
                CloseMessages();
                Missions missions = Space.Get<Missions>();
                missions.Values.RemoveAll(m => m.StationId == StationId);
                missions.Reversed.RemoveAll(m => m.StationId == StationId);
                Factions factions = Space.Get<Factions>();
                MissionSystem.CreateMission(Space.Get<MissionFactory>(), missions, Space.Get<News>(), Space.SpaceTime, Space.Get<TravelMetadata>(),
                    type, Space.Get<Stations>().Get(StationId), factions.Get("corp_helix"), factions.Get("pirates_redtide"));

                Game.Run("click _button", "frames 2");
                Assert.Contains(Localization.Get($"missiontype.{type}.name"), Game.Screen(), StringComparison.OrdinalIgnoreCase);
                StartTheRaid();
            });
        }

        /// <summary>
        /// In the raid's preparation: a mercenary and a class picked, the raid started with no gear, its messages read.
        /// </summary>
        private static void StartTheRaid()
        {
            Game.Run("click _selectMercButton", "frames 2", "click MercenaryPanel(Clone)", "frames 2");
            Game.Run("click _selectClassButton", "frames 2", "click _button", "frames 2", "click _selectClassButton", "frames 2");
            // No gear: the preparation asks once more.
            Game.Run("click _startOperationButton", "frames 2", "click _yesButton", "frames 2");
            // The briefing's message, then the fade, the generation and the raid's own messages.
            CloseMessages();
            Game.Run("frames 300");
            CloseMessages();
        }

        /// <summary>
        /// The player uses the stage's lift and picks the last floor in the lift's window.
        /// </summary>
        internal static string TakeTheLiftToTheLastStage()
        {
            return Game.CaptureErrors(() =>
            {
                Dungeon.Get<MapObstacles>().Elevators.Single().DoInteraction();
                Game.Run("frames 2");
                ElevatorFloorPanel last = UI.Get<ElevatorWindow>().GetComponentsInChildren<ElevatorFloorPanel>().Last();
                Assert.True(HostInput.Click(last.transform.Find("_button").gameObject));
                Game.Run("frames 300");
                CloseMessages();
            });
        }

        internal static void CloseMessages()
        {
            // The first press shows the whole text, the second closes it.
            for (int i = 0; i < 6 && Game.Screen().Contains("[NarrativeTextScreen]"); i++)
            {
                Game.Run("click _okButton", "frames 2");
            }
        }
    }
}
