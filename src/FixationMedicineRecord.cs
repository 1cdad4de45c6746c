/*
 * Usable, stackable medicine record that may be kept in a vest. It holds per-key wound heal
 * chances, the nature types it applies to, flat health, Qmorphos and pain values, a fix-resolution
 * turn count, and effect chance and progression tables.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class FixationMedicineRecord : UsableItemRecord, IStackableRecord, IAllowInVestRecord
    {
        public override int InventorySortOrder => 11;
        public Dictionary<string, float> HealWoundChances { get; set; }
        public List<string> NatureTypes { get; set; }
        public short MaxStack { get; set; }
        public int HealthValue { get; set; }
        public int QmorphosValue { get; set; }
        public int PainValue { get; set; }
        public int FixResolutionTurns { get; set; }
        public Dictionary<string, float> EffectChance { get; set; }
        public Dictionary<string, int> EffectProgression { get; set; }
    }
}
