/*
 * Applies a consumable's buff entries to a creature, one effect per key. A heal-efficiency key
 * adds its effect only on a successful roll; "cannibalism" is matched but adds nothing here, and
 * unknown keys only log a warning.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public static class BuffsSystem
    {
        public static void ConsumableBuffApply(Creature creature, ConsumableRecord record)
        {
            foreach (KeyValuePair<string, float> buff in record.Buffs)
            {
                switch (buff.Key)
                {
                    case "healEfficiency":
                        ApplyHealEfficiency(creature, record, buff.Value);
                        break;
                    
                    case "intoxication":
                        // The buff value is truncated to an int for the second argument, so 2.9
                        // becomes 2.
                        DrunkAccuracyReduce alcohol = new DrunkAccuracyReduce(-0.2f, (int)buff.Value);
                        creature.CreatureData.EffectsController.Add(alcohol);
                        break;
                    
                    case "cannibalism":
                        break;
                    
                    default:
                        Debug.LogWarning("There are no `" + buff.Key + "` effect mapped");
                        break;
                }
            }
        }

        private static void ApplyHealEfficiency(Creature creature, ConsumableRecord record, float baseChance)
        {
            // The value is read as a probability: 0.3 passes about 30% of the time and 1 or more
            // always. Unity's float Random.Range includes both ends.
            bool isChance = (Random.Range(0f, 1f) <= baseChance);
            if (isChance == false)
            {
                return;
            }
            
            creature.CreatureData.EffectsController.Add(new HealEfficiency(record.FixWeights, record.Duration));
        }
    }
}
