/*
 * Integration tests that boot the game, start a new game through its UI and check procedural
 * missions: a mission appearing at the home station with its reverse side and its expiry into
 * news, the objectives the mission factory draws for each mission kind, a won strategy starting
 * its story mission, and reward examples. Most tests start through StartNewGame, then read state
 * through the SpaceGameMode singleton's Get and drive the game with Game.Run frames, clicks and
 * keys. RunUntil advances space time until a lambda yields an object. Where errors are captured,
 * the texts are concatenated and asserted free of "Exception" at the end.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    public class MissionsTests
    {
        /// <summary>
        /// Station id used to look up the mission, its reverse and the news of its end.
        /// </summary>
        private const string HomeStation = "station_hearth_outpost";

        [Fact]
        public void AFactionsMissionAppearsAtTheStationIsTakenOnBothSidesAndExpiresWithItsOutcome()
        {
            // The errors string gathers every CaptureErrors result so that the single assertion at
            // the end reports all of them together.
            string errors = StartNewGame();
            Missions missions = Space.Get<Missions>();
            Mission mission = null;
            // RunUntil gives null if a game month passes with no mission at the station, and then
            // NotNull fails.
            errors += Game.CaptureErrors(() => mission = RunUntil(() => missions.Get(HomeStation, false)));
            Assert.NotNull(mission);
            // The status is computed from the missions, the factions and the current space time
            // for that one station.
            Assert.Equal(StationStatus.Mission, StationSystem.GetStationStatus(missions, Space.Get<Factions>(), Space.SpaceTime, Space.Get<Stations>().Get(HomeStation)));

            // The station's panel opens the raid preparation for the mission, and the reverse
            // mission is the other side of the same fight.
            errors += Game.CaptureErrors(() => Game.Run("click _button", "frames 2"));
            string screen = Game.Screen();
            Assert.Contains("[PrepareRaidScreen]", screen);
            Assert.Contains(Localization.Get($"missiontype.{mission.ProcMissionType}.name"), screen, StringComparison.OrdinalIgnoreCase);
            // Passing true looks the station up among the reversed missions instead of the regular
            // ones.
            Mission reverse = missions.Get(HomeStation, true);
            Assert.Equal(Data.ProcMissions.Get(mission.ProcMissionType).ReverseMissionType, reverse.ProcMissionType);
            Assert.Equal(mission.VictimFactionId, reverse.BeneficiaryFactionId);
            errors += Game.CaptureErrors(() => Game.Run("click _swapSideToDefenseButton", "frames 2"));
            Assert.Contains(Localization.Get($"missiontype.{reverse.ProcMissionType}.name"), Game.Screen(), StringComparison.OrdinalIgnoreCase);

            // Left alone, it expires: the factions settle it and the news tells how.
            errors += Game.CaptureErrors(() => Game.Run("click _backButton", "frames 2"));
            Space.SpaceTime.TimeScale = TimeScale.X100;
            // The lambda yields the already found mission only once time is past ExpireTime, so
            // the loop runs until expiry; if expiry lies more than 30 game days ahead, RunUntil
            // stops at its limit first.
            errors += Game.CaptureErrors(() => RunUntil(() => Space.SpaceTime.Time > mission.ExpireTime ? mission : null));
            Assert.DoesNotContain(mission, missions.Values);
            Assert.DoesNotContain(reverse, missions.Reversed);
            ProcMissionRecord record = Data.ProcMissions.Get(mission.ProcMissionType);
            // Either end news type counts, but it must name the station and be created no earlier
            // than the expiry time.
            Assert.Contains(Space.Get<News>().Values, n => (n.NewsType == record.NewsTypeEndGood || n.NewsType == record.NewsTypeEndFail)
                                                          && n.Parameters.Contains(HomeStation) && n.CreationDate >= mission.ExpireTime);
            // The captured errors are the assertion message, so a failure prints what the game
            // logged.
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void EachMissionKindTakesItsObjectiveFromThePairsRowAndADefenseIsOneStaticStageThatHoldsOnlyItsTurns()
        {
            StartNewGame();
            var factory = Space.Get<MissionFactory>();
            Factions factions = Space.Get<Factions>();
            Faction corp = factions.Get("corp_helix");
            Faction pirates = factions.Get("pirates_redtide");
            Station den = Space.Get<Stations>().Get("station_cinder_den");
            // The objective row is looked up by the beneficiary's faction type first, then the
            // victim's.
            ProcMissionObjectiveRecord pair = Data.ProcMissionObjectives.Get(corp.FactionType, pirates.FactionType);

            Mission elimination = factory.CreateProceduralMission(ProceduralMissionType.Elimination, den, corp, pirates);
            Assert.Equal(WinCondition.KillMonster, elimination.WinCondition.WinCondition);
            // ProcSubTypeVariant counts from 1: variant 1 reads MonsterVariants[0].
            Assert.Equal(pair.MonsterVariants[elimination.ProcSubTypeVariant - 1], elimination.WinCondition.WinConditionParameters[0]);
            // Parameter 1 holds the kill count as text; for "3" the last stage's drop list must
            // hold exactly three ids of the pair's first monster variant.
            int kills = int.Parse(elimination.WinCondition.WinConditionParameters[1]);
            DungeonGenerationPlan last = elimination.LocationPlans[elimination.WorldStructure.FindLastStage().UniqueInternalID];
            Assert.Equal(kills, last.AdditionalMonsterIdsDrop.Count(id => id == pair.MonsterVariants[0]));

            Mission sabotage = factory.CreateProceduralMission(ProceduralMissionType.Sabotage, den, corp, pirates);
            Assert.Equal(pair.ObstacleVariants[sabotage.ProcSubTypeVariant - 1], sabotage.WinCondition.WinConditionParameters[0]);
            // Every location whose CustomID contains "stage" must start with a counter of -1.
            Assert.All(sabotage.WorldStructure.Locations.Where(l => l.CustomID.Contains("stage")),
                l => Assert.Equal(-1, sabotage.WinCondition.StageCounters[l.CustomID]));

            Mission defense = factory.CreateProceduralMission(ProceduralMissionType.Defense, den, corp, pirates);
            Assert.Equal(WinCondition.Defense, defense.WinCondition.WinCondition);
            // The only parameter is the global defense duration in turns, as a string.
            Assert.Equal(new[] { Data.Global.DefenseMissionDurationTurns.ToString() }, defense.WinCondition.WinConditionParameters);
            // Single fails if the defense world holds any location besides its one stage.
            GameLocation stage = Assert.Single(defense.WorldStructure.Locations);
            DungeonGenerationPlan plan = defense.LocationPlans[stage.UniqueInternalID];
            // The presets come from the first preset folder of the station's mission template.
            BinaryPresetsMap.Presets presets = Data.PresetsMap.GetPresets(Data.ProcMissionTemplates.GetRecord(den.Record.MissionTemplateId).PresetFolders[0]);
            Assert.Contains(plan.Rules, r => r.RuleType == PresetRuleType.StaticLocation && presets.Defense.Contains(r.PresetBinaryIds.Single()));
            // The plan may hold neither objective rooms nor a rooms group made of exactly the
            // common presets.
            Assert.DoesNotContain(plan.Rules, r => r.RuleType == PresetRuleType.ObjectiveRooms || r.RuleType == PresetRuleType.RoomsGroup && r.PresetBinaryIds.SequenceEqual(presets.Common));
        }

        [Fact]
        public void AWonStrategyMovesTheQuestlineOnAndItsStoryMissionAndSpaceScenarioStartOnce()
        {
            string errors = StartNewGame();
            Faction corp = Space.Get<Factions>().Get("corp_helix");
            Missions missions = Space.Get<Missions>();
            errors += Game.CaptureErrors(() => Game.Run("frames 10"));
            // Ten frames let the new game settle with the corporation on its first questline step.
            Assert.Equal("qcorp_1", corp.QuestlineId);

            // The strategies are won at 60 reputation.
            corp.PlayerReputation = 60;
            // Two frames are enough for the reputation change to move the questline to its next
            // step.
            errors += Game.CaptureErrors(() => Game.Run("frames 2"));
            Assert.Equal("qcorp_2", corp.QuestlineId);
            Assert.Equal("strat_spark", corp.CurrentStrategy);
            Assert.Contains(Space.Get<News>().Values, n => n.NewsType == NewsType.FactionStatusChange && n.Parameters.Contains("strat_spark"));
            Mission story = Assert.Single(missions.Values, m => m.StoryId == "FromSparkToFlame");
            Assert.True(story.IsStoryMission);
            Assert.Equal("pirates_redtide", Space.Get<Stations>().Get(story.StationId).OwnerFactionId);

            // Its space scenario speaks once the HUD is free and then unblocks the mission.
            story.IsBlocked = true;
            errors += Game.CaptureErrors(() => Game.Run("frames 5"));
            Assert.Contains(Localization.Get("ui.dialog.sparktoflame_jane_enough_power_msg"), Game.Screen());
            // The first press shows the whole text, the second closes it.
            errors += Game.CaptureErrors(() => Game.Run("click _okButton", "frames 2", "click _okButton", "frames 5"));
            Assert.False(story.IsBlocked);

            // The step stays until its story mission is finished.
            errors += Game.CaptureErrors(() => Game.Run("frames 60"));
            Assert.Equal("qcorp_2", corp.QuestlineId);
            Assert.Single(missions.Values, m => m.StoryId == "FromSparkToFlame");
            Assert.DoesNotContain("[NarrativeTextScreen]", Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void ARewardsExampleHoldsTheRewardsBackpackHeightAndImplantSockets()
        {
            // Easy, the first of the difficulty screen's panels, doubles backpack heights.
            Game.Boot();
            // The same clicks as StartNewGame but with the first difficulty panel picked; errors
            // are not captured here.
            Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2", "click _newSlotButton", "frames 2",
                "click DifficultyPanel(Clone)#1", "frames 2", "click _startBtn", "frames 900");
            // A fresh mission outside the Missions list serves only as the holder of the examples.
            var mission = new Mission();
            var factory = SingletonMonoBehaviour<ItemFactory>.Instance;
            BasePickupItem backpack = MissionSystem.AddReward(factory, mission, "backpack_small");
            BasePickupItem augmentation = MissionSystem.AddReward(factory, mission, "aug_cyber_arm");

            // AddReward appends an example per call, so the last two are the backpack's and the
            // augmentation's, in call order.
            BasePickupItem[] examples = mission.RewardItemsExample.TakeLast(2).ToArray();
            Assert.Equal(ItemInteractionSystem.GetBackpackHeight(backpack), ItemInteractionSystem.GetBackpackHeight(examples[0]));
            // An example without an AugmentationComponent counts as zero sockets.
            Assert.Equal(augmentation.Comp<AugmentationComponent>().GetImplantSocketsCount(), examples[1].Comp<AugmentationComponent>()?.GetImplantSocketsCount() ?? 0);
        }

        /// <summary>
        /// Resolved on each access, so it follows the singleton that is live at the moment.
        /// </summary>
        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        /// <summary>
        /// Runs space time at the fastest speed, closing the narrative messages on the way, until
        /// found gives something (or a game month passes).
        /// </summary>
        private static T RunUntil<T>(Func<T> found) where T : class
        {
            Space.SpaceTime.TimeScale = TimeScale.X100;
            // The limit is counted in game time from the call, so a slow scale still ends after 30
            // game days.
            DateTime end = Space.SpaceTime.Time.AddDays(30);
            // Checked once before any frames run, so an already present result returns without
            // advancing time.
            T result = found();
            while (result == null && Space.SpaceTime.Time < end)
            {
                Game.Run("frames 10");
                // A narrative message is closed with its ok button each time it shows, so the run
                // goes on past it.
                if (UI.IsShowing<NarrativeTextScreen>())
                {
                    Game.Run("click _okButton", "frames 2");
                }
                result = found();
            }
            return result;
        }

        private static string StartNewGame()
        {
            Game.Boot();
            // The 900 frames cover the intro that plays before the space HUD.
            return Game.CaptureErrors(() => Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2",
                "click _newSlotButton", "frames 2", "click _startBtn", "frames 900"));
        }
    }
}
