/*
 * Breakable record that ties an item to a perk id, with a flag for whether Baron can use it.
 */
namespace MELLAFEN
{
    public class SkullRecord : BreakableItemRecord
    {
        public override int InventorySortOrder => 15;
        public string PerkId { get; set; }
        public bool CanBaronUse { get; set; }
    }
}
