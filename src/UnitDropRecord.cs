/*
 * Data record for a droppable unit: tech level, size range, lists of float-string pairs for
 * leaders and mob classes, allowed factions, weight and points.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Serializable]
    public class UnitDropRecord : IDroppableInfo
    {
        public int TechLevel { get; set; }
        public IntRange UnitSize { get; set; }
        public List<Tuple<float, string>> LeaderSpawn { get; set; }
        public List<Tuple<float, string>> MobClasses { get; set; }
        public List<string> AllowedFactions { get; set; }
        public float Weight { get; set; }
        public float Points { get; set; }
    }
}
