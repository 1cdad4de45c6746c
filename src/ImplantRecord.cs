/*
 * Augmentation item record: its class, an active flag, the slot type it fits, nature types, bonus
 * and penalty effect tables, the item types that can charge it, and a capacity size.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class ImplantRecord : ItemRecord
    {
        public AugmentationClass AugmentationClass { get; set; }
        public bool IsActive { get; set; }
        public string SlotType { get; set; }
        public List<string> NatureTypes { get; set; }
        public Dictionary<string, float> ImplicitBonusEffects { get; set; }
        public Dictionary<string, float> ImplicitPenaltyEffects { get; set; }
        public List<string> ChargeItemTypes { get; set; }
        public int CapacitySize { get; set; }
    }
}
