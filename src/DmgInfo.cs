/*
 * Saved value struct holding a damage range, crit chance and crit multiplier. Because it is a
 * struct, each operator copies its left operand and returns a changed copy, leaving its inputs as
 * they were.
 */
using System.Runtime.CompilerServices;
namespace MELLAFEN
{
    public struct DmgInfo
    {
        /// <summary>
        /// Sums the damage range and crit chance but keeps the left operand's damage type and crit
        /// multiplier.
        /// </summary>
        public static DmgInfo operator +(DmgInfo a, DmgInfo b)
        {
            DmgInfo result = a;
            result.minDmg += b.minDmg;
            result.maxDmg += b.maxDmg;
            result.critChance += b.critChance;
            return result;
        }
        /// <summary>
        /// A flat bonus shifts both ends of the range: 3–5 plus 2 becomes 5–7.
        /// </summary>
        public static DmgInfo operator +(DmgInfo a, int addedFlatDmg)
        {
            DmgInfo result = a;
            result.minDmg += addedFlatDmg;
            result.maxDmg += addedFlatDmg;
            return result;
        }
        [Save]
        public string damage;
        [Save]
        public int minDmg;
        [Save]
        public int maxDmg;
        [Save]
        public float critChance;
        [Save]
        public float critDmg;

        /// <summary>
        /// Converts from the runtime form, turning its damage type id back into a string through
        /// SharedStringIds.
        /// </summary>
        public static DmgInfo ToLegacy(DmgInfoRuntime runtime) =>
            new DmgInfo
            {
                damage = SharedStringIds.Get(runtime.DamageTypeId),
                minDmg = runtime.MinDmg,
                maxDmg = runtime.MaxDmg,
                critChance = runtime.CritChance,
                critDmg = runtime.CritDmg
            };

    }
}
