/*
 * Saved timestamps marking when each recurring world tick last ran. The parameterless constructor
 * serves reflection when loading. The other constructor seeds every timer from the current
 * SpaceTime for a new game.
 */
using System;

namespace MELLAFEN
{
    [RegisterInState]
    public class SpaceTickTimers : IWrapTypeOnSave
    {
        [Save] public DateTime LastIncomeDeltaResetTime { get; set; }

        [Save] public DateTime LastTechTickTime { get; set; }

        [Save] public DateTime LastFactionsTick { get; set; }

        [Save] public DateTime UpdateWorldPrices { get; set; }

        [Save] public DateTime LastAddedItemsToStations { get; set; }
        [Save] public bool WasStationsItemsAdded { get; set; }

        public SpaceTickTimers() { } // Empty constructor for reflection

        public SpaceTickTimers(SpaceTime spaceTime)
        {
            // For example, a start at day D gives D minus 7 days.
            LastIncomeDeltaResetTime = spaceTime.Time.AddDays(-7); // resetting week income delta since game start
            LastTechTickTime = spaceTime.Time;
            // Set one full FactionTickIntervalHours in the past, so at game start a whole interval
            // has already elapsed. For example, an interval of 24 at time T gives T minus 24 h.
            LastFactionsTick = spaceTime.Time.AddHours(-Data.Global.FactionTickIntervalHours);
            UpdateWorldPrices = spaceTime.Time;

            LastAddedItemsToStations = spaceTime.Time;
            WasStationsItemsAdded = false;
        }
    }
}
