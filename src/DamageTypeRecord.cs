/*
 * Config record for a damage type, holding its resist type strings, whether it is physical
 * (DamageHitInfo reads this) and its status effect settings.
 */
using System.Collections.Generic;
namespace MELLAFEN
{
    public class DamageTypeRecord : ConfigTableRecord
    {
        public List<string> ResistTypes { get; set; }
        public string StatusEffect { get; set; }
        public bool IsPhysical { get; set; }
        public float ChanceToApply { get; set; }
        public float StatusDamageModifier { get; set; }
        public float StatusResistModifier { get; set; }
    }
}
