/*
 * Config record with a faction's starting power, tech level and player reputation, plus its type,
 * alliance, creature and class ids, mission and reward flags, and drop categories. Its descriptor
 * is the shared ContentDescriptor cast to FactionDescriptor, and it is null if the descriptor is
 * another type.
 */
using System.Collections.Generic;
namespace MELLAFEN
{
    public class FactionRecord : ConfigTableRecord
    {
        public FactionDescriptor Descriptor { get { return this.ContentDescriptor as FactionDescriptor; } }
        public bool Enabled { get; set; }
        public int InitialPower { get; set; }
        public int InitialTechLevel { get; set; }
        public float InitialPlayerReputation { get; set; }
        public FactionType FactionType { get; set; }
        public string AllianceType { get; set; }
        public float SpawnMissionChance { get; set; }
        public string GuardCreatureId { get; set; }
        public string AgentCreatureId { get; set; }
        public string CeoMobClassId { get; set; }
        public int MinQmorphosWhenVictims { get; set; }
        public bool UseGeneralRewards { get; set; }
        public bool PortraitsByStrategy { get; set; }
        public bool CanBeCaptured { get; set; }
        public List<string> ItemDropCategories { get; set; }
    }
}
