/*
 * Saved game clock holding the current time, the start date, the time scale (X1 by default) and
 * the pause flag. DeltaTime carries no [Save] attribute.
 */
using System;

namespace MELLAFEN
{
    [RegisterInState]
    public class SpaceTime : IWrapTypeOnSave
    {
        [Save] public DateTime Time;
        [Save] public DateTime StartGameDate;
        [Save] public TimeScale TimeScale = TimeScale.X1;
        [Save] public bool Paused;
        
        public float DeltaTime;

        public SpaceTime() { } // Empty constructor for reflection
    }
}
