/*
 * Config row describing a station: its space object, initial owner, power and tech gains, capture
 * settings, mission templates, type, drop percent and population limits. Station keeps a reference
 * to it and copies its Id.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class StationRecord : ConfigTableRecord
    {
        public string SpaceObjectId { get; set; }
        public string InitialOwnerFactionId { get; set; }
        public int Power { get; set; }
        
        public int PowerGain { get; set; }
        public float TechLevelGain { get; set; }

        public bool UncapturableByDefault { get; set; }

        public float CaptureChance { get; set; }

        public string MissionTemplateId { get; set; }
        public string MissionNameTemplateId { get; set; }
        public string BramfaturaId{ get; set; }
        public string StationType { get; set; }
        public float SpaceObjectItemDropPercent { get; set; }
        public int InitialPopulation { get; set; }
        public int MaxPopulation { get; set; }
    }
}
