/*
 * Maps damage-type ids to heal bonus values for a limited time. Merging averages rather than sums.
 * Each key is averaged with an existing entry or added when new, and an incoming "all" entry is
 * averaged into every damage type instead. The durations of the two effects are averaged as well.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class HealEfficiency : Buff, IEffectWithView
    {
        [Save]
        private readonly Dictionary<string, float> _healBuffs = new Dictionary<string, float>();
        public Dictionary<string, float> HealBuffs => _healBuffs;

        public float ViewValue => Duration;
        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => true;
        public bool IsRedView => false;
        public bool BlinkOnChange => true;
        
        public HealEfficiency() { }

        public HealEfficiency(Dictionary<string, float> healBuffs, int duration)
        {
            foreach (var buff in healBuffs)
            {
                // Entries are copied, so later changes to the caller's dictionary do not reach
                // this buff; an "all" key is stored as a plain key here.
                _healBuffs[buff.Key] = buff.Value;
            }
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ProcessActionPoint()
        {
            if (_creature == null || !IsTurnStart) return;
            
            base.ProcessActionPoint();
        }
        
        public override void Merge(BaseEffect other)
        {
            var otherHealEfficiency = other as HealEfficiency;
            MergeHealMap(otherHealEfficiency.HealBuffs);
            
            // Durations 3 and 4 give 3.5, which rounds to 4. Durations 2 and 3 give 2.5, which
            // Mathf.RoundToInt rounds to the even 2.
            Duration = Mathf.RoundToInt((Duration + otherHealEfficiency.Duration) / 2f);
            OriginalDuration = Duration;
        }
        
        private void MergeHealMap(Dictionary<string, float> otherHealBuffs)
        {
            // When "all" is present, every other incoming key is ignored.
            if (otherHealBuffs.TryGetValue("all", out float sharedValue))
            {
                ApplyToAllDamageTypes(sharedValue);
                return;
            }

            foreach (var buffEntry in otherHealBuffs)
            {
                MergeOrAddValue(buffEntry.Key, buffEntry.Value);
            }
        }
        
        private void ApplyToAllDamageTypes(float value)
        {
            // Each known damage type id is merged with the shared value, including types this buff
            // has no entry for yet.
            foreach (var damageType in Data.DamageTypes.Ids)
            {
                MergeOrAddValue(damageType, value);
            }
        }
        
        private void MergeOrAddValue(string key, float value)
        {
            if (_healBuffs.ContainsKey(key))
            {
                _healBuffs[key] = MergeValues(_healBuffs[key], value);
            }
            else
            {
                _healBuffs.Add(key, value);
            }
        }
        
        private float MergeValues(float existingValue, float newValue)
        {
            // An existing 0.2 and an incoming 0.4 become 0.3.
            return (existingValue + newValue) / 2f;
        }
    }
}
