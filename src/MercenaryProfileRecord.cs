/*
 * Config record with a mercenary profile's base stats, appearance and voice settings. Clone makes
 * a memberwise copy under a new id and gives it its own ResistSheet and WoundSlots lists; other
 * reference members, such as Immunity, stay shared with the source.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class MercenaryProfileRecord : ConfigTableRecord
    {
        public int ModifyStartCost { get; set; }
        public float ModifyStep { get; set; }
        public int ModifyLevelLimit { get; set; }

        public int Health { get; set; }
        public List<DmgResist> ResistSheet { get; set; }
        public List<string> WoundSlots { get; set; }
        public DmgInfo MeleeDamage { get; set; }
        public float MeleeAccuracy { get; set; }
        public float RangeAccuracy { get; set; }
        public float ReceiveAmputationChance { get; set; }
        public float ReceiveWoundChanceMult { get; set; }
        public float AttackWoundChanceMult { get; set; }
        public float Dodge { get; set; }
        public int Los { get; set; }
        public int StarvationLimit { get; set; }
        public int PainThresholdLimit { get; set; }
        public int PainThresholdRegen { get; set; }
        public string TalentPerkId { get; set; }
        public string ActorId { get; set; }
        public int SkinIndex { get; set; }
        public string HairType { get; set; }
        public string HairColorHex { get; set; }
        public string VoiceBank { get; set; }
        public List<string> Immunity { get; set; }
        public CreatureClass CreatureClass { get; set; }

        public MercenaryProfileRecord Clone(string id)
        {
            var result = (MercenaryProfileRecord)MemberwiseClone();
            result.Id = id;
            result.TalentPerkId = SerializationHelper.MakeDeepCopy(TalentPerkId);
            // The new list holds the same elements as the source, so edits to the list itself stay
            // separate. ResistSheet must be non-null, or the loop throws.
            result.ResistSheet = new List<DmgResist>();
            foreach (var dmgResist in ResistSheet)
            {
                result.ResistSheet.Add(dmgResist);
            }

            result.WoundSlots = SerializationHelper.MakeDeepCopy(WoundSlots);
            return result;
        }
    }
}
