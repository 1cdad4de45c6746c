using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Config row of a wound type (woundtypes table): the damage type that causes it, the status
    /// effect it may apply, and its wound effects (id to parameter) for each kind of body part and
    /// wound category.
    /// </summary>
    public class WoundRecord : ConfigTableRecord
    {
        public string DamageType { get; set; }
        public string OnWoundEffectId { get; set; }
        public float StatusEffectApplyChance { get; set; }
        public Dictionary<string, float> HumanWoundEffects { get; set; }
        public Dictionary<string, float> CyberWoundEffects { get; set; }
        public Dictionary<string, float> QuasimorphWoundEffects { get; set; }
        public Dictionary<string, float> AmputationEffects { get; set; }
        public Dictionary<string, float> MinorEffects { get; set; }
    }
}
