/*
 * Travel state between space objects. Most fields are runtime only. The Save-marked fields keep
 * the Bramfatura counters, the in-Bramfatura flag and the current space object across a save.
 * TravelTimer and FlightTime together give normalized flight progress.
 */
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class TravelMetadata : IWrapTypeOnSave
    {
        public double TravelFinalOrbitT;
        public double StartTravelOrbitT;
        public float FlightTime;
        public float FlightTimeBeforePause;

        /// <summary>
        /// Any State other than None counts as travelling.
        /// </summary>
        public bool IsInTravel => State != TravelState.None;

        public Vector3 ExitOrbitPoint;
        public Vector3 TargetOrbitPoint;
        public bool ArrivalSoundPlayed;
        public TimeScale TimeScaleBeforeTravel;
        public float InitialTravelDistance;
        public System.DateTime TravelStartTime;
        public double TravelHoursDuration;

        public TravelPathBuilder TravelPathBuilder;
        public bool IsSateliteFlight;

        [Save]
        public bool IsInBramfatura;
        
        [Save]
        public int BramfaturaCounter;
        
        [Save]
        public int BramfaturaCounterStartValue;
        
        [Save]
        public string CurrentSpaceObject = string.Empty;

        public TravelState State;

        public Timer TravelTimer = new Timer();

        /// <summary>
        /// Progress from 0 toward 1 over FlightTime. With FlightTime at 0, the float division gives
        /// infinity or NaN instead of throwing.
        /// </summary>
        public float FlightTimeNorm => TravelTimer.Time / FlightTime;
        public string TargetSpaceObject = string.Empty;
        
        [Save]
        public int BramfaturaCounterBeforeTravel;
        [Save]
        public int BramfaturaCounterAfterTravel;

        public string InitialTravelSpaceObjectId = string.Empty;
        public bool IsOrbitRingsActive = true;
    }
}
