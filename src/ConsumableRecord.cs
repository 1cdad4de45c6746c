/*
 * Describes an item that can be used, stacked, expire and be kept in a vest. It carries flat stat
 * changes, chances to fix or heal all wounds, and string-keyed tables of fix weights, buffs,
 * effect chances and effect progression.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class ConsumableRecord : UsableItemRecord, IStackableRecord, IExpirableRecord, IAllowInVestRecord
    {
        /// <summary>
        /// Inventory sort key. 12 places consumables after fixation medicine (11) and before repair
        /// items (13).
        /// </summary>
        public override int InventorySortOrder => 12;
        public string GarbageItemId { get; set; }
        public short MaxStack { get; set; }
        public int StarvationValue { get; set; }
        public int HealthValue { get; set; }
        public int Duration { get; set; }
        public int MaxHealthValue { get; set; }
        public int QmorphosValue { get; set; }
        public int PainValue { get; set; }
        public float FixAllWoundsChance { get; set; }
        public float HealAllWoundsChance { get; set; }
        public Dictionary<string, float> FixWeights { get; set; }
        public Dictionary<string, float> Buffs { get; set; }
        public Dictionary<string, float> EffectChance { get; set; }
        public Dictionary<string, int> EffectProgression { get; set; }
    }
}
