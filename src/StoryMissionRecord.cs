/*
 * Holds one story mission row from a config table: the station and the two faction ids involved,
 * prize items, win condition and its parameters, the minimum tech level, drop list options,
 * per-stage point and faction maps, required items, and override and lock ids.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MELLAFEN
{
    public class StoryMissionRecord : ConfigTableRecord
    {
        public string StationId { get; set; }
        public string BeneficiaryFactionId { get; set; }
        public string VictimFactionId { get; set; }
        public List<string> PrizeItems { get; set; }
        /// <summary>
        /// WinConditionParameters are kept as strings, to be read according to WinCondition.
        /// </summary>
        public WinCondition WinCondition { get; set; }
        public List<string> WinConditionParameters { get; set; }
        public int MinTechLevel { get; set; }
        public bool UseBiomeDropLists { get; set; }
        /// <summary>
        /// The three stage maps are keyed by stage name as a string; like the lists, they stay null
        /// unless the config sets them.
        /// </summary>
        public Dictionary<string, int> ItemsPointsByStages { get; set; }
        public Dictionary<string, int> MonsterPointsByStages { get; set; }
        public Dictionary<string, string> FactionIdsByStages { get; set; }
        public List<string> ItemsRequirement { get; set; }
        public string OverrideBramfaturaId { get; set; }
        public string LockedSpaceScenarioId { get; set; }
    }
}
