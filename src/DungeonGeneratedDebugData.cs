/*
 * Collects records of the monster groups and items placed during a dungeon generation, with point
 * totals, for debugging. Items go through AddItemData, which keeps ItemsUsedPoints in step.
 * Monster records and the other totals are public fields set from outside. Clear zeroes all the
 * totals and empties both lists.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class DungeonGeneratedDebugData
    {
        public float MonstersTotalPoints;
        public float MonstersUsedPoints;
        public List<MonsterGroupData> MonstersData = new List<MonsterGroupData>();

        public struct MonsterData
        {
            public string MonsterId;
            public bool IsLeader;
            public CellPosition Position;
        }

        public class MonsterGroupData
        {
            public string DebugLabel;
            public float GroupIndex;
            public float Points;
            public bool IsQuestGroup;
            public int TechLevelLimit;
            public List<MonsterData> Monsters = new List<MonsterData>();
        }

        public float ItemsTotalPoints;
        public float ItemsUsedPoints;
        public List<ItemData> ItemsData = new List<ItemData>();

        public struct ItemData
        {
            public string ItemId;
            public string ContainerId;
            public float Points;
            public CellPosition Position;
            public bool SpawnedInContainer;
            public bool IsManualContainerDrop;
            public bool IsQuest;
        }

        /// <summary>
        /// ItemsUsedPoints equals the sum of Points added since the last Clear only as long as
        /// ItemsData is not changed directly.
        /// </summary>
        public void AddItemData(ItemData itemData)
        {
            ItemsData.Add(itemData);
            ItemsUsedPoints += itemData.Points;
        }

        public void Clear()
        {
            MonstersTotalPoints = 0;
            MonstersUsedPoints = 0;
            MonstersData.Clear();

            ItemsTotalPoints = 0;
            ItemsUsedPoints = 0;
            ItemsData.Clear();
        }
    }
}
