/*
 * Tests that drive a fresh game through the star-map UI and check travel from departure to
 * arrival. Each test restarts the game with SpaceWorldTests.StartNewGame, then reads state from
 * the SpaceGameMode singleton. The checked state covers TravelMetadata state and location, the
 * ship's orbit, SpaceTime's clock and scale, and the News list. The Depart helper opens the star
 * map, selects a destination and clicks departure. The tests then advance a set number of frames
 * before asserting.
 */
using System;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    public class TravelTests
    {
        /// <summary>
        /// Expression-bodied, so every access fetches the current instance, including the one
        /// created by each StartNewGame.
        /// </summary>
        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        [Fact]
        public void FromTheStarMapTheShipLeavesItsOrbitTravelsWhileTimePassesAndOrbitsTheDestination()
        {
            // Error text from start-up and from each captured stage is appended here and checked
            // once at the end.
            string errors = SpaceWorldTests.StartNewGame();
            TravelMetadata travel = Space.TravelMetadata;
            Spaceship ship = Space.Get<Spaceship>();
            DateTime start = Space.SpaceTime.Time;

            errors += Game.CaptureErrors(() => Depart("planet_cinder"));
            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            Assert.True(travel.IsInTravel);
            Assert.Equal(TimeScale.DynamicTravel, Space.SpaceTime.TimeScale);

            // By this frame count the ship should be mid-flight, with no orbit and an empty
            // current object.
            errors += Game.CaptureErrors(() => Game.Run("frames 420"));
            Assert.Equal(TravelState.Travelling, travel.State);
            Assert.Equal(string.Empty, travel.CurrentSpaceObject);
            Assert.Null(ship.Orbit);

            errors += Game.CaptureErrors(() => Game.Run("frames 900"));
            Assert.Equal(TravelState.Idle, travel.State);
            Assert.Equal("planet_cinder", travel.CurrentSpaceObject);
            Assert.Same(Space.Get<SpaceObjects>().Get("planet_cinder").OrbitRing, ship.Orbit);
            // The clock must have advanced by at least the trip's computed hours since departure.
            Assert.True(Space.SpaceTime.Time >= start.AddHours(travel.TravelHoursDuration));
            Assert.Equal(TimeScale.X1, Space.SpaceTime.TimeScale);
            Assert.Contains("CINDER ORBIT", Game.Screen());
            Assert.False(travel.IsInTravel);

            // Arrived, the ship sets off again: to the moon.
            errors += Game.CaptureErrors(() => Depart("moon_pale"));
            Assert.True(travel.IsInTravel);
            errors += Game.CaptureErrors(() => Game.Run("frames 1320"));
            Assert.False(travel.IsInTravel);
            Assert.Equal("moon_pale", travel.CurrentSpaceObject);
            // Fails only if any captured text contains "Exception", and shows all collected errors
            // as the message.
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheTripTakesTheHoursOfItsDistanceAndAHopToASatelliteIsTheShorterFlight()
        {
            SpaceWorldTests.StartNewGame();
            TravelMetadata travel = Space.TravelMetadata;
            SpaceObjects spaceObjects = Space.Get<SpaceObjects>();
            DateTime start = Space.SpaceTime.Time;
            float distance = Vector3.Distance(spaceObjects.Get("planet_hearth").transform.localPosition,
                spaceObjects.Get("moon_pale").transform.localPosition);

            Depart("moon_pale");
            Assert.True(travel.IsSateliteFlight);
            Assert.Equal(Data.Global.FlightTimeToSatelite, travel.FlightTime);
            // Expected duration is distance times DistanceToHours, compared to three decimal
            // places; for example, a distance of 2 with a factor of 5 gives 10 hours.
            Assert.Equal(distance * Data.Global.DistanceToHours, travel.TravelHoursDuration, 3);

            // Halfway through the flight, game time is halfway through the trip.
            Game.Run($"frames {(int)(travel.FlightTime * 30)}");
            double hours = (Space.SpaceTime.Time - start).TotalHours;
            // The 40–60% window absorbs frame timing, so a 10-hour trip passes if 4 to 6 hours
            // have elapsed.
            Assert.InRange(hours, travel.TravelHoursDuration * 0.4, travel.TravelHoursDuration * 0.6);
        }

        [Fact]
        public void OnTheWayNeitherTheStarMapNorTheTimeSpeedCanBeChangedAndNoNewsComes()
        {
            SpaceWorldTests.StartNewGame();
            // A new game starts with news, and departing empties it.
            Assert.NotEmpty(Space.Get<News>().Values);
            Depart("planet_cinder");
            Assert.Empty(Space.Get<News>().Values);

            // Both clicks happen mid-flight and must be ignored.
            Game.Run("click _timeX100", "click _starmapButton", "frames 2");
            Assert.Equal(TimeScale.DynamicTravel, Space.SpaceTime.TimeScale);
            Assert.DoesNotContain("[StarmapScreen]", Game.Screen());

            Game.Run("frames 600");
            Assert.True(Space.TravelMetadata.IsInTravel);
            Assert.Empty(Space.Get<News>().Values);
        }

        /// <summary>
        /// Opens the star map from the HUD, picks the destination's panel (as the HUD picks the current one)
        /// and departs.
        /// </summary>
        private static void Depart(string spaceObjectId)
        {
            Game.Run("click _starmapButton", "frames 2");
            Assert.Contains("[StarmapScreen]", Game.Screen());
            // The panel is selected through the screen's API rather than by a click.
            UI.Get<StarmapScreen>().SelectDestination(spaceObjectId);
            Game.Run("frames 2", "click _departureButton", "frames 2");
        }
    }
}
