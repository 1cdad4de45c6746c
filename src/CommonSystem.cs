/*
 * Runs a callback once for each whole interval elapsed between lastTickTime and gameTime.
 * lastTickTime advances in exact interval steps, so any leftover time carries into the next call
 * instead of being lost. The two overloads differ only in taking the interval by reference or by
 * value.
 */
using System;

namespace MELLAFEN
{
    public static class CommonSystem
    {
        public static void ProcessInterval(
            DateTime gameTime,
            ref float intervalInSecs,
            ref DateTime lastTickTime,
            Action processTick
        )
        {
            var timeSpan = gameTime - lastTickTime;
            var timePassed = timeSpan.TotalSeconds;
            // Example: interval 2 and 5 seconds elapsed gives two ticks, lastTickTime moves
            // forward 4 seconds and 1 second carries over. With less than one interval elapsed
            // nothing runs.
            while (timePassed >= intervalInSecs)
            {
                timePassed -= intervalInSecs;
                lastTickTime = lastTickTime.AddSeconds(intervalInSecs);
                processTick();
            }
        }

        public static void ProcessInterval(
            DateTime gameTime,
            float interval,
            ref DateTime lastTickTime,
            Action processTick
        )
        {
            var timeSpan = gameTime - lastTickTime;
            var timePassed = timeSpan.TotalSeconds;
            while (timePassed >= interval)
            {
                timePassed -= interval;
                lastTickTime = lastTickTime.AddSeconds(interval);
                processTick();
            }
        }
    }
}
