/*
 * Stackable, expirable throwable record with a fuse length in turns, a throw range with under- and
 * overthrow limits, a ricochet flag, a penalty-ignore chance and an explosion id.
 */
namespace MELLAFEN
{
    public class GrenadeRecord : ItemRecord, IStackableRecord, IAllowInVestRecord, IExpirableRecord
    {
        public override int InventorySortOrder => 9;
        public int TurnsToExplode { get; set; }
        public bool RicochetTrajectory { get; set; }
        public int Range { get; set; }
        public int MaxUnderthrowDistance { get; set; }
        public int MaxOverthrowDistance { get; set; }
        public float IgnorePenaltyChance { get; set; }
        public string Explosion { get; set; }
        public short MaxStack { get; set; }
    }
}
