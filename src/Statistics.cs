/*
 * Saved counters for game statistics and kills per creature class. Every read treats an absent key
 * as 0, and every increase creates the key when needed.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class Statistics : IWrapTypeOnSave
    {
        [Save] private Dictionary<StatisticType, int> _stats = new Dictionary<StatisticType, int>();
        [Save] private Dictionary<CreatureClass, int> _killStats = new Dictionary<CreatureClass, int>();

        public void IncreaseStatistic(StatisticType type, int amount = 1)
        {
            // The amount is added as given, defaulting to 1.
            if(_stats.ContainsKey(type)) _stats[type] += amount;
            else _stats.Add(type, amount);
        }

        public int GetStatistic(StatisticType type)
        {
            if(_stats.TryGetValue(type, out int val))
            {
                return val;
            }
            else return 0;
        }

        public int GetSumOfStatistics(params StatisticType[] types)
        {
            int count = 0;
            foreach (StatisticType type in types)
            {
                if(_stats.TryGetValue(type, out int val))
                {
                    count += val;
                }
            }

            return count;
        }

        public void IncreaseKillStatistic(CreatureClass creatureClass)
        {
            // Each call adds exactly one kill.
            if (!_killStats.ContainsKey(creatureClass)) _killStats[creatureClass]  = 1;
            else _killStats[creatureClass] += 1;
        }

        public int GetKillStatistic(CreatureClass creatureClass)
        {
            if (_killStats.TryGetValue(creatureClass, out int val))
            {
                return val;
            }
            else return 0;
        }

        public int GetTotalKills()
        {
            int count = 0;
            foreach (int kills in _killStats.Values)
            {
                count += kills;
            }

            return count;
        }
    }
}
