/*
 * Saved counters for a faction strategy's progress: power, tech level, reputation, captured
 * stations, missions won per victim and per mission type, and received item counts. Clear resets
 * everything except the two timestamps.
 */
using System;
using System.Collections.Generic;
namespace MELLAFEN
{
    public class StrategyProgressData
    {
        public void Clear()
        {
            this.Power = 0;
            this.TechLevel = 0;
            this.Reputation = 0f;
            this.StationsCaptured = 0;
            this.FactionWarVictimId = string.Empty;
            this.StationsCapturedSOFilter = string.Empty;
            this.MissionsAgainst.Clear();
            this.MissionsOfType.Clear();
            this.ReceivedItems.Clear();
        }
        public void AddMissionVictory(Mission mission, string victimId)
        {
            // TryAdd starts a new victim at 1, and otherwise the existing count is incremented.
            if (!this.MissionsAgainst.TryAdd(victimId, 1))
            {
                this.MissionsAgainst[victimId]++;
            }
            // Story missions count only toward MissionsAgainst. MissionsOfType is keyed by the
            // name of the procedural mission type.
            if (!mission.IsStoryMission && !this.MissionsOfType.TryAdd(mission.ProcMissionType.ToString(), 1))
            {
                this.MissionsOfType[mission.ProcMissionType.ToString()]++;
            }
        }
        public void ReceiveItem(BasePickupItem item)
        {
            // Only item ids already present as keys are counted, and others are ignored. The ids
            // to track must therefore be put into ReceivedItems first.
            if (this.ReceivedItems.ContainsKey(item.Id))
            {
                // Adds the whole stack, so a stack of 5 adds 5.
                this.ReceivedItems[item.Id] += (int)item.StackCount;
            }
        }
        public void ReceiveItem(string itemId, int count)
        {
            if (this.ReceivedItems.ContainsKey(itemId))
            {
                this.ReceivedItems[itemId] += count;
            }
        }
        [Save]
        public int Power;
        [Save]
        public int TechLevel;
        [Save]
        public float Reputation;
        [Save]
        public string StationsCapturedSOFilter;
        [Save]
        public int StationsCaptured;
        [Save]
        public string FactionWarVictimId;
        [Save]
        public DateTime StrategyEndTime;
        [Save]
        public DateTime LastDefenseBonusGainTime;
        [Save]
        public Dictionary<string, int> MissionsAgainst = new();
        [Save]
        public Dictionary<string, int> MissionsOfType = new();
        [Save]
        public Dictionary<string, int> ReceivedItems = new();
    }
}
