using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    public class MissionsTests
    {
        private const string HomeStation = "station_hearth_outpost";

        [Fact]
        public void AFactionsMissionAppearsAtTheStationIsTakenOnBothSidesAndExpiresWithItsOutcome()
        {
            string errors = StartNewGame();
            Missions missions = Space.Get<Missions>();
            Mission mission = null;
            errors += CaptureErrors(() => mission = RunUntil(() => missions.Get(HomeStation, false)));
            Assert.NotNull(mission);
            Assert.Equal(StationStatus.Mission, StationSystem.GetStationStatus(missions, Space.Get<Factions>(), Space.SpaceTime, Space.Get<Stations>().Get(HomeStation)));

            // The station's panel opens the raid preparation for the mission, and the reverse
            // mission is the other side of the same fight.
            errors += CaptureErrors(() => Game.Run("click _button", "frames 2"));
            string screen = Game.Screen();
            Assert.Contains("[PrepareRaidScreen]", screen);
            Assert.Contains($"missiontype.{mission.ProcMissionType}.name", screen);
            Mission reverse = missions.Get(HomeStation, true);
            Assert.Equal(Data.ProcMissions.Get(mission.ProcMissionType).ReverseMissionType, reverse.ProcMissionType);
            Assert.Equal(mission.VictimFactionId, reverse.BeneficiaryFactionId);
            errors += CaptureErrors(() => Game.Run("click _swapSideToDefenseButton", "frames 2"));
            Assert.Contains($"missiontype.{reverse.ProcMissionType}.name", Game.Screen());

            // Left alone, it expires: the factions settle it and the news tells how.
            errors += CaptureErrors(() => Game.Run("click _backButton", "frames 2"));
            Space.SpaceTime.TimeScale = TimeScale.X100;
            errors += CaptureErrors(() => RunUntil(() => Space.SpaceTime.Time > mission.ExpireTime ? mission : null));
            Assert.DoesNotContain(mission, missions.Values);
            Assert.DoesNotContain(reverse, missions.Reversed);
            ProcMissionRecord record = Data.ProcMissions.Get(mission.ProcMissionType);
            Assert.Contains(Space.Get<News>().Values, n => (n.NewsType == record.NewsTypeEndGood || n.NewsType == record.NewsTypeEndFail)
                                                          && n.Parameters.Contains(HomeStation) && n.CreationDate >= mission.ExpireTime);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        /// <summary>
        /// Runs space time at the fastest speed, closing the narrative messages on the way, until
        /// found gives something (or a game month passes).
        /// </summary>
        private static T RunUntil<T>(Func<T> found) where T : class
        {
            Space.SpaceTime.TimeScale = TimeScale.X100;
            DateTime end = Space.SpaceTime.Time.AddDays(30);
            T result = found();
            while (result == null && Space.SpaceTime.Time < end)
            {
                Game.Run("frames 10");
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
            UnityEngine.Random.InitState(7);
            Game.Boot();
            return CaptureErrors(() => Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2",
                "click _newSlotButton", "frames 2", "click _startBtn", "frames 900"));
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
