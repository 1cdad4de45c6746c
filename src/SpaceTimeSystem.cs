/*
 * Creates the game clock from the configured start date and advances it every space frame. Each
 * update scales the frame delta by the current TimeScale. It then zeroes the delta while the UI
 * check reports a screen or the ship is inside a bramfatura. During travel it freezes and resumes
 * the travel timer around pauses, and in DynamicTravel mode it derives the clock from travel
 * progress instead of accumulating seconds.
 */
using System;
using System.Globalization;
using MELLAFEN;
using UnityEngine;

namespace MELLAFEN {
    public static class SpaceTimeSystem {
        public static SpaceTime Create() {
            // ParseExact with the invariant culture requires StartGameDate to match the given
            // pattern exactly; any other form throws FormatException.
            SpaceTime spaceTime = new SpaceTime {
                StartGameDate = DateTime.ParseExact(Data.Global.StartGameDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            };
            spaceTime.Time = spaceTime.StartGameDate;
            return spaceTime;
        }

        [GameLoopUpdate(GameLoopGroup.Space)]
        public static void Update(SpaceTime spaceTime, TravelMetadata travelData, Spaceship spaceship, SpaceObjects spaceObjects) {
            // RealTime and any unlisted scale keep the raw frame delta; for example, X4 with a
            // multiplier of 60 and a 0.02 s frame adds 1.2 game seconds.
            double num = Time.deltaTime;
            switch (spaceTime.TimeScale) {
                case TimeScale.TutorialPause:
                    num = 0.0;
                    break;
                case TimeScale.RealTime:
                    num = Time.deltaTime;
                    break;
                case TimeScale.X1:
                    num *= Data.Global.TimeScaleX1Mult;
                    break;
                case TimeScale.X4:
                    num *= Data.Global.TimeScaleX4Mult;
                    break;
                case TimeScale.X10:
                    num *= Data.Global.TimeScaleX10Mult;
                    break;
                case TimeScale.X100:
                    num *= Data.Global.TimeScaleX100Mult;
                    break;
                case TimeScale.DynamicTravel:
                    num *= TravelSystem.CalcDynamicTravelTimescale(spaceship, spaceObjects, travelData);
                    break;
            }

            bool flag = UI.IsAnyShowing(typeof(SpaceHudScreen));
            spaceTime.Paused = flag;
            if (!travelData.IsInTravel && spaceTime.Paused) {
                num = 0;
            } else {
                if (travelData.IsInTravel) {
                    if (flag) {
                        // Stores the elapsed flight time only on the first paused frame, while no
                        // earlier value is held.
                        if (travelData.FlightTimeBeforePause <= 0f) {
                            travelData.FlightTimeBeforePause = travelData.TravelTimer.Time;
                        }

                        travelData.TravelTimer.Pause();
                        num = 0;
                    } else {
                        // On resume, the timer is restarted and the stored flight time is added
                        // back, and the stored value is then cleared.
                        if (travelData.FlightTimeBeforePause > 0f) {
                            travelData.TravelTimer.Start();
                            travelData.TravelTimer.AddTime(travelData.FlightTimeBeforePause);
                        }

                        travelData.FlightTimeBeforePause = 0f;
                    }
                }

                if (travelData.IsInBramfatura) {
                    num = 0;
                } else if (spaceTime.TimeScale == TimeScale.DynamicTravel) {
                    // The clock is interpolated from flight progress: 5 of 20 flight seconds on a
                    // 40-hour trip puts it at start + 10 hours; it is only moved on frames with a
                    // positive delta.
                    float num2 = travelData.TravelTimer.Time / travelData.FlightTime;
                    if (num > 0.0) {
                        spaceTime.Time = travelData.TravelStartTime.AddHours(travelData.TravelHoursDuration * num2);
                    }
                } else {
                    spaceTime.Time = spaceTime.Time.AddSeconds(num);
                }
            }

            // Receives the scaled delta, or 0 when paused; in DynamicTravel this is the scaled
            // frame delta, not the interpolated clock change.
            spaceTime.DeltaTime = (float)num;
        }
    }
}
