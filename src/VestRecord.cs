/*
 * Resist record with a slot capacity, a reload turn modifier and a drop chance once broken.
 */
namespace MELLAFEN
{
    public class VestRecord : ResistRecord
    {
        public override int InventorySortOrder => 6;
        public int SlotCapacity { get; set; }
        public int ReloadTurnMod { get; set; }
        public float DropChanceOnBroken { get; set; }
    }
}
