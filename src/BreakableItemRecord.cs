/*
 * Durability data shared by item records that can break: maximum, the floor after repair, an
 * unbreakable flag and repair item ids.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Serializable]
    public class BreakableItemRecord: ItemRecord
    {
        public int MaxDurability { get; set; }

        public int MinDurabilityAfterRepair { get; set; }

        public bool Unbreakable { get; set; }

        public List<string> RepairItemIds { get; set; }
    }
}
