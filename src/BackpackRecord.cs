/*
 * Backpack configuration on top of breakable-item data: grid size, drop chance when broken, servo
 * arm flag, weight multiplier, reload turn modifier and inventory sort order 6.
 */
using System;

namespace MELLAFEN
{
    [Serializable]
    public class BackpackRecord : BreakableItemRecord
    {
        public override int InventorySortOrder => 6;

        public int Width { get; set; }
        public int Height { get; set; }
        public float DropChanceOnBroken { get; set; }
        public bool AddServoArm { get; set; }
        public float BackpackWeightMult { get; set; }
        public int ReloadTurnMod { get; set; }
    }
}
