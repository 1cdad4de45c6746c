/*
 * Config row for one status effect, read by StatusEffect: progression and renewal types, per-stage
 * tables mapping wound effect ids to the value handed to the wound factory, level step modifiers,
 * the resist divisor, the hold duration range, the visual state, and bad luck step and cap values.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class StatusEffectsRecord : ConfigTableRecord
    {
        public StatusEffectProgressionType ProgressionType { get; set; }
        public StatusEffectRenewalType RenewalType { get; set; }
        public Dictionary<string, float> Stage1WoundEffects { get; set; }
        public Dictionary<string, float> Stage2WoundEffects { get; set; }
        public Dictionary<string, float> Stage3WoundEffects { get; set; }
        public Dictionary<string, float> Stage4WoundEffects { get; set; }
        public float IncrementModifier { get; set; }
        public float DecrementModifier { get; set; }
        public float ResistModifier { get; set; }
        public int HoldDurationMin { get; set; }
        public int HoldDurationMax { get; set; }
        public CreatureVisualState VisualState { get; set; }
        public float BadLuckStep { get; set; }
        public float BadLuckCap { get; set; }
    }
}
