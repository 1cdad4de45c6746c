/*
 * Holds the settings of one procedural mission type: its reverse type, power cost, objective count
 * bounds, item drop multiplier, station capture or loss on outcome, buffs and debuffs to power and
 * tech level, the news types posted at start and end, and a content descriptor.
 */
using UnityEngine;
namespace MELLAFEN
{
    public class ProcMissionRecord
    {
        public ProceduralMissionType ProcMissionType { get; set; }

        public ProceduralMissionType ReverseMissionType { get; set; }
        public float ItemsDropPointsMult { get; set; } = 0;
        /// <summary>
        /// Numeric fields default to 0 and the flags to false, so any value a config does not set
        /// has no effect.
        /// </summary>
        public int PowerCost { get; set; } = 0;
        public int MinObjectivesCount { get; set; } = 0;
        public int MaxObjectivesCount { get; set; } = 0;

        public bool CapturesStationOnWin { get; set; } = false;
        public bool LosesStationOnLose { get; set; } = false;
        /// <summary>
        /// A CellPosition used to hold a pair of values, with no default given here.
        /// </summary>
        public CellPosition StationPopulationDebuffRange { get; set; }
        public float StationPowerDebuff { get; set; } = 0;

        public float PowerBuff { get; set; } = 0;
        public float PowerDebuff { get; set; } = 0;

        public float StationTechLevelDebuff { get; set; } = 0;
        public float TechLevelDebuff { get; set; } = 0;
        public float TechLevelBuff { get; set; } = 0;

        public NewsType NewsTypeStart { get; set; }
        public NewsType NewsTypeEndGood { get; set; }
        public NewsType NewsTypeEndFail { get; set; }
        public ProcMissionDescriptor ContentDescriptor { get; set; }
    }
}
