/*
 * A config table record describing a barter: its input items and population, its output items,
 * tech level and power gains, and its production time in hours.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class BarterReceipt : ConfigTableRecord
    {
        public List<ItemQuantity> InputItems { get; set; }
        public int InputPopulation { get; set; }

        public List<ItemQuantity> OutputItems { get; set; }
        public float OutputTechLevelGain { get; set; }
        public int OutputPowerGain { get; set; }

        public float ProduceTimeInHours { get; set; }
    }
}
