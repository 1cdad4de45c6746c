/*
 * Holds a damage type id, a min–max damage range and two crit values.
 */
namespace MELLAFEN
{
    public struct DmgInfoRuntime
    {
        public int DamageTypeId;

        public int MinDmg;
        public int MaxDmg;
        public float CritChance;
        public float CritDmg;
    }
}
