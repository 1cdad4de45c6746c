/*
 * Holds one preset rule: its type, an item-on-floor percentage, a count, and lists of preset
 * binary ids, item table ids and monster table ids. Serialize and Deserialize write and read these
 * fields in the same fixed order through BinaryWriter and BinaryReader, with each list preceded by
 * its Int32 length, so the two methods must change together. Copy replaces the type, percentage
 * and all three lists with another rule's values and leaves Count as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MELLAFEN
{
    [Serializable]
    public class PresetRule
    {
        [Save] public PresetRuleType RuleType;
        [Save] public int ItemsOnFloorPercent;
        [Save] public int Count;

        [Save] public List<int> PresetBinaryIds = new List<int>();
        [Save] public List<string> ItemsTableIds = new ();
        [Save] public List<string> MonstersTableIds = new();

        public void RemovePreset(int binaryId)
        {
            // List.Remove drops only the first matching id, so any duplicates of it stay in the
            // list.
            PresetBinaryIds.Remove(binaryId);
        }

        public void Copy(PresetRule copyTarget)
        {
            RuleType = copyTarget.RuleType;
            ItemsOnFloorPercent = copyTarget.ItemsOnFloorPercent;

            // The lists are cleared and refilled rather than reassigned, so this rule keeps its
            // own list instances and later edits to copyTarget's lists do not show up here.
            PresetBinaryIds.Clear();
            PresetBinaryIds.AddRange(copyTarget.PresetBinaryIds);

            ItemsTableIds.Clear();
            foreach (string itemsTableId in copyTarget.ItemsTableIds)
            {
                ItemsTableIds.Add(itemsTableId);
            }
            MonstersTableIds.Clear();
            foreach (string monstersTableId in copyTarget.MonstersTableIds)
            {
                MonstersTableIds.Add(monstersTableId);
            }
        }

        public void Serialize(BinaryWriter stream)
        {
            // The enum is written as a 4-byte Int32, matching the ReadInt32 cast in Deserialize.
            stream.Write((int)RuleType);
            stream.Write(ItemsOnFloorPercent);
            stream.Write(Count);

            // Example: a rule with two preset ids and no table ids writes three ints, then 2 and
            // both ids, then 0 and 0.
            stream.Write(PresetBinaryIds.Count);
            foreach (int presetBinaryId in PresetBinaryIds)
            {
                stream.Write(presetBinaryId);
            }

            stream.Write(ItemsTableIds.Count);
            foreach (string itemsTableId in ItemsTableIds)
            {
                // BinaryWriter stores each string with its own length prefix, which ReadString
                // uses to split the strings apart when reading.
                stream.Write(itemsTableId);
            }

            stream.Write(MonstersTableIds.Count);
            foreach (string monstersTableId in MonstersTableIds)
            {
                stream.Write(monstersTableId);
            }
        }

        public void Deserialize(BinaryReader stream)
        {
            // Casting an int to an enum does not check the value, so a number outside
            // PresetRuleType's members is stored as it is.
            RuleType = (PresetRuleType)stream.ReadInt32();
            ItemsOnFloorPercent = stream.ReadInt32();
            Count = stream.ReadInt32();

            int presetBinaryIdsCount = stream.ReadInt32();
            // Clearing first means that deserializing into an existing rule replaces its ids
            // instead of appending to them.
            PresetBinaryIds.Clear();
            for (int i = 0; i < presetBinaryIdsCount; i++)
            {
                PresetBinaryIds.Add(stream.ReadInt32());
            }

            int itemsTableIdsCount = stream.ReadInt32();
            ItemsTableIds.Clear();
            for (int i = 0; i < itemsTableIdsCount; i++)
            {
                ItemsTableIds.Add(stream.ReadString());
            }

            int monstersTableIdsCount = stream.ReadInt32();
            MonstersTableIds.Clear();
            for (int i = 0; i < monstersTableIdsCount; i++)
            {
                MonstersTableIds.Add(stream.ReadString());
            }
        }
    }
}
