/*
 * Keeps a saved counter per effect id inside an endless effect. IncrementCounter starts an unknown
 * id at 1, ResetCounter sets a known id back to 0 and leaves unknown ids absent, and GetCounter
 * reports 0 for any id not yet counted.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class StatusEffectBadLuck : BaseEffect
    {
        [Save]
        private Dictionary<string, int> _counters = new Dictionary<string, int>();

        public StatusEffectBadLuck()
        {
            Endless = true;
        }

        public void IncrementCounter(string effectId)
        {
            if (_counters.ContainsKey(effectId))
            {
                _counters[effectId]++;
            }
            else
            {
                _counters.Add(effectId, 1);
            }
        }

        public void ResetCounter(string effectId)
        {
            if (_counters.ContainsKey(effectId))
            {
                _counters[effectId] = 0;
            }
        }
        
        public int GetCounter(string effectId)
        {
            if (_counters.TryGetValue(effectId, out var count))
            {
                return count;
            }
            return 0;
        }
    }
}
