/*
 * Stackable item record that grants an amount of experience, with a perk count and the perk ids
 * the experience may go to.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class ExpGainerRecord : ItemRecord, IStackableRecord
    {
        public override int InventorySortOrder => 18;
        public short MaxStack { get; set; }
        public int ExpAmount { get; set; }
        public int ExpPerkCount { get; set; }
        public List<string> AllowedPerkIds { get; set; }
    }
}
