using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Describes a group of mob class ids with an optional leader and group settings. When
    /// LeaderMobClassId is non-empty, the leader counts as member index 0 and comes first in
    /// enumeration, which shifts every Members entry up by one. GetMembersCount, GetMember and the
    /// enumerator all follow this ordering.
    /// </summary>
    [Serializable]
    public class Unit : IEnumerable<UnitMember>
    {
        public int GroupIndex = -1;

        public string LeaderMobClassId;
        public List<string> Members = new();

        public int TechLevelLimit = -1;

        public bool IsQuestGroup;
        public bool IsEventGroup;
        public float Points;
        public string FactionId;
        public string DebugNote;
        
        public CreatureAlliance Alliance = CreatureAlliance.VictimFaction;
    
        public int GetMembersCount()
        {
            int count = Members.Count;
            if (!string.IsNullOrEmpty(LeaderMobClassId))
                count++;
            return count;
        }

        /// <summary>
        /// Example: with leader "L" and Members ["a", "b"], the count is 3, index 0 returns "L"
        /// with isLeader true, and index 2 returns "b". Without a leader, indices map straight to
        /// Members. An index out of range throws from the list indexer.
        /// </summary>
        public string GetMember(int index, out bool isLeader)
        {
            isLeader = false;

            if (string.IsNullOrEmpty(LeaderMobClassId))
            {
                return Members[index];
            }

            if (index == 0)
            {
                isLeader = true;
                return LeaderMobClassId;
            }

            return Members[index - 1];
        }
        
        /// <summary>
        /// Items are produced lazily, and each step builds a new UnitMember.
        /// </summary>
        public IEnumerator<UnitMember> GetEnumerator()
        {
            if (!string.IsNullOrEmpty(LeaderMobClassId))
                yield return new UnitMember { MobClassId = LeaderMobClassId, IsLeader = true };

            foreach (string member in Members)
                yield return new UnitMember { MobClassId = member, IsLeader = false };
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => GetEnumerator();    
    }
}
