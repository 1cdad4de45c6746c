/*
 * State-registered store of population change history per string key. Each entry records the game
 * time, the population before the change, the delta and the reason.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class PopulationDebugData
    {
        public struct PopChangedEntry
        {
            public DateTime GameTime;
            public int Before;
            public int PopulationDelta;
            public PopulationChangeReason Reason;
        }

        public Dictionary<string, List<PopChangedEntry>> TrackedStations = new Dictionary<string, List<PopChangedEntry>>();
    }
}
