/*
 * Describes the settings for generating a dungeon level: grid size, point limits, rules, table
 * ids, tile and door ids, global light and free-form string parameters. The constructor fills the
 * tile and door lists with default entries. Copy overwrites one plan with another. Serialize and
 * Deserialize write and read the same fields in one fixed binary order. TileId is a tileset id
 * plus index that serializes itself as a string and then an int. Any field added to Serialize must
 * be read at the same position in Deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Tileset id and index; index stays 0 when only tilesetId is set, as in the plan's
    /// constructor.
    /// </summary>
    public class TileId
    {
        [Save] public string tilesetId;
        [Save] public int index;

        public void Serialize(BinaryWriter stream)
        {
            stream.Write(tilesetId);
            stream.Write(index);
        }

        /// <summary>
        /// Reads in the exact order Serialize writes: the string first, then a 32-bit int.
        /// </summary>
        public void Deserialize(BinaryReader stream)
        {
            tilesetId = stream.ReadString();
            index = stream.ReadInt32();
        }
    }

    public class DungeonGenerationPlan
    {
        public const string EMPTY_TILESET_ID = "none";
        public const int TILES_ID_COUNT = 6; // Surface, top, left, right, back, darkness;
        public const int DOORS_ID_COUNT = 4; // Closed, open, locked, destroyed;

        [Save] public int QuestGroupsCount { get; set; }
        [Save] public int QuestGroupTechLevelBonus { get; set; }
        [Save] public string InterfloorLadderId { get; set; }

        [Save] public int MapGridWidth { get; set; }
        [Save] public int MapGridHeight { get; set; }

        [Save] public int MonstersPointsLimit { get; set; }
        [Save] public int ItemsPointsLimit { get; set; }

        [Save] public List<PresetRule> Rules = new List<PresetRule>();

        [Save] public List<string> ItemsTableIds = new List<string>();
        [Save] public List<string> MonstersTableIds = new List<string>();

        /// <summary>
        /// The constructor argument is only an initial capacity; the plan's constructor adds the
        /// actual entries.
        /// </summary>
        [Save] public List<TileId> SurfaceTileIds = new List<TileId>(TILES_ID_COUNT);
        [Save] public List<TileId> CornerWallTileIds = new List<TileId>(TILES_ID_COUNT);
        [Save] public List<TileId> FacadeWallTileIds = new List<TileId>(TILES_ID_COUNT);

        [Save] public List<string> VertDoorIds = new List<string>(DOORS_ID_COUNT);
        [Save] public List<string> HorDoorIds = new List<string>(DOORS_ID_COUNT);

        [Save] public float GlobalLightIntensity { get; set; } = 1f;
        [Save] public Color GlobalLightColor { get; set; } = Color.white;

        [Save] public Dictionary<string, string> CustomParameters = new Dictionary<string, string>();

        [Save] public List<string> AdditionalItemIdsDrop = new List<string>();
        [Save] public List<string> AdditionalMonsterIdsDrop = new List<string>();

        /// <summary>
        /// Fills every tile list with TILES_ID_COUNT entries and every door list with
        /// DOORS_ID_COUNT entries, so a new plan is complete before any data is loaded into it.
        /// </summary>
        public DungeonGenerationPlan()
        {
            // data needs valid record because of UI require exactly TILES_ID_COUNT records
            for (int tileIndex = 0; tileIndex < TILES_ID_COUNT; tileIndex++)
            {
                // Each default tile uses EMPTY_TILESET_ID with index 0.
                SurfaceTileIds.Add(new TileId() {tilesetId = EMPTY_TILESET_ID});
                CornerWallTileIds.Add(new TileId() {tilesetId = EMPTY_TILESET_ID});
                FacadeWallTileIds.Add(new TileId() {tilesetId = EMPTY_TILESET_ID});
            }

            for (int doorIndex = 0; doorIndex < DOORS_ID_COUNT; doorIndex++)
            {
                // no 'empty' doors yet
                VertDoorIds.Add("23bb641f-4504-4c0d-ab73-a6bf0ebd71ac");
                HorDoorIds.Add("4b59c568-d642-4e9d-a156-6c5e5e1368f4");
            }

            // The default grid is 80 by 50.
            MapGridWidth = 80;
            MapGridHeight = 50;

            InterfloorLadderId = "50fef4dc-3f69-4840-8f8e-f486ddc9ea4e";

            // The value is stored as text through ToString, like every CustomParameters entry.
            CustomParameters.Add("ContainersPercent", Data.Global.ItemDropContainersPercent.ToString());
        }

        public PresetRule AddRule()
        {
            // Appends a default rule and returns it so the caller can fill it in.
            PresetRule newRule = new PresetRule();
            this.Rules.Add(newRule);

            return newRule;
        }

        public void RemoveRule(PresetRule rule)
        {
            // Removes only the first matching entry; a rule that is not in the list is ignored.
            this.Rules.Remove(rule);
        }

        public bool GetParameter(string parameterName, out string parameterValue)
        {
            // Returns false and sets parameterValue to null when the name is missing.
            return CustomParameters.TryGetValue(parameterName, out parameterValue);
        }

        public PresetRule GetRule(PresetRuleType ruleType)
        {
            // Returns the first rule of that type in list order, or null if there is none.
            for (int ruleIndex = 0; ruleIndex < Rules.Count; ruleIndex++)
            {
                if (Rules[ruleIndex].RuleType == ruleType)
                    return Rules[ruleIndex];
            }

            return null;
        }

        #region Serialization

        /// <summary>
        /// Copies the members below from copyTarget into this plan, replacing what was there,
        /// including the constructor's default entries.
        /// </summary>
        public void Copy(DungeonGenerationPlan copyTarget)
        {
            this.MapGridWidth = copyTarget.MapGridWidth;
            this.MapGridHeight = copyTarget.MapGridHeight;

            this.MonstersPointsLimit = copyTarget.MonstersPointsLimit;
            this.ItemsPointsLimit = copyTarget.ItemsPointsLimit;

            this.GlobalLightColor = copyTarget.GlobalLightColor;
            this.GlobalLightIntensity = copyTarget.GlobalLightIntensity;

            this.InterfloorLadderId = copyTarget.InterfloorLadderId;

            this.Rules.Clear();
            foreach (PresetRule sourceRule in copyTarget.Rules)
            {
                // Rules are duplicated through PresetRule.Copy, so the two plans hold separate
                // rule objects.
                PresetRule newRule = new PresetRule();
                newRule.Copy(sourceRule);

                this.Rules.Add(newRule);
            }

            this.ItemsTableIds.Clear();
            foreach (string itemTableId in copyTarget.ItemsTableIds)
            {
                this.ItemsTableIds.Add(itemTableId);
            }

            this.MonstersTableIds.Clear();
            foreach (string monsterTableId in copyTarget.MonstersTableIds)
            {
                this.MonstersTableIds.Add(monsterTableId);
            }

            this.SurfaceTileIds.Clear();
            // TileId is a class, so both plans share the same TileId objects after the copy;
            // changing one plan's tilesetId or index changes the other's.
            foreach (TileId tileId in copyTarget.SurfaceTileIds)
            {
                this.SurfaceTileIds.Add(tileId);
            }

            this.CornerWallTileIds.Clear();
            foreach (TileId cornerTileId in copyTarget.CornerWallTileIds)
            {
                this.CornerWallTileIds.Add(cornerTileId);
            }

            this.FacadeWallTileIds.Clear();
            foreach (TileId sideTileId in copyTarget.FacadeWallTileIds)
            {
                this.FacadeWallTileIds.Add(sideTileId);
            }

            this.VertDoorIds.Clear();
            foreach (string doorId in copyTarget.VertDoorIds)
            {
                this.VertDoorIds.Add(doorId);
            }

            this.HorDoorIds.Clear();
            foreach (string doorId in copyTarget.HorDoorIds)
            {
                this.HorDoorIds.Add(doorId);
            }

            this.AdditionalItemIdsDrop.Clear();
            foreach (string itemId in copyTarget.AdditionalItemIdsDrop)
            {
                this.AdditionalItemIdsDrop.Add(itemId);
            }

            this.AdditionalMonsterIdsDrop.Clear();
            foreach (string monsterGroupId in copyTarget.AdditionalMonsterIdsDrop)
            {
                this.AdditionalMonsterIdsDrop.Add(monsterGroupId);
            }

            this.CustomParameters.Clear();
            foreach (var valuePair in copyTarget.CustomParameters)
            {
                this.CustomParameters.Add(valuePair.Key, valuePair.Value);
            }
        }

        public void Serialize(BinaryWriter stream)
        {
            // The literal 0 writes a 32-bit int, which Deserialize reads into additionalFields
            // before anything else.
            stream.Write(0); // to prevent breaking change; for extra fields

            // The field order here must match Deserialize exactly, because nothing in the stream
            // marks where a field begins.
            stream.Write(this.MapGridWidth);
            stream.Write(this.MapGridHeight);

            stream.Write(this.MonstersPointsLimit);
            stream.Write(this.ItemsPointsLimit);

            stream.Write(this.InterfloorLadderId);

            stream.Write(this.GlobalLightIntensity);
            SerializationHelper.SerializeColor(stream, GlobalLightColor);

            // The rule count comes before the rules so Deserialize knows how many to read.
            stream.Write(this.Rules.Count);
            foreach (PresetRule rule in this.Rules)
                rule.Serialize(stream);

            SerializationHelper.SerializeStringList(stream, ItemsTableIds);
            SerializationHelper.SerializeStringList(stream, MonstersTableIds);

            SerializationHelper.SerializeTileIdList(stream, SurfaceTileIds);
            SerializationHelper.SerializeTileIdList(stream, CornerWallTileIds);
            SerializationHelper.SerializeTileIdList(stream, FacadeWallTileIds);

            SerializationHelper.SerializeStringList(stream, VertDoorIds);
            SerializationHelper.SerializeStringList(stream, HorDoorIds);

            SerializationHelper.SerializeStringList(stream, AdditionalItemIdsDrop);
            SerializationHelper.SerializeStringList(stream, AdditionalMonsterIdsDrop);

            // Parameters are written as a count, then a key string and a value string for each
            // pair, in dictionary enumeration order.
            stream.Write(this.CustomParameters.Count);
            foreach (var valuePair in this.CustomParameters)
            {
                stream.Write(valuePair.Key);
                stream.Write(valuePair.Value);
            }
        }

        public void Deserialize(BinaryReader stream)
        {
            // Read to stay aligned with the leading int that Serialize writes; the value is not
            // used further here.
            int additionalFields = stream.ReadInt32();

            this.MapGridWidth = stream.ReadInt32();
            this.MapGridHeight = stream.ReadInt32();

            this.MonstersPointsLimit = stream.ReadInt32();
            this.ItemsPointsLimit = stream.ReadInt32();

            this.InterfloorLadderId = stream.ReadString();

            this.GlobalLightIntensity = stream.ReadSingle();
            this.GlobalLightColor = SerializationHelper.DeserializeColor(stream);

            int rulesCount = stream.ReadInt32();
            // Rules and CustomParameters are emptied before reading, so the constructor's or
            // earlier entries are replaced rather than appended to.
            this.Rules.Clear();
            for (int i = 0; i < rulesCount; i++)
            {
                PresetRule rule = new PresetRule();
                rule.Deserialize(stream);
                this.Rules.Add(rule);
            }

            SerializationHelper.DeserializeStringList(stream, ItemsTableIds);
            SerializationHelper.DeserializeStringList(stream, MonstersTableIds);

            SerializationHelper.DeserializeTileIdList(stream, SurfaceTileIds);
            SerializationHelper.DeserializeTileIdList(stream, CornerWallTileIds);
            SerializationHelper.DeserializeTileIdList(stream, FacadeWallTileIds);

            SerializationHelper.DeserializeStringList(stream, VertDoorIds);
            SerializationHelper.DeserializeStringList(stream, HorDoorIds);

            SerializationHelper.DeserializeStringList(stream, AdditionalItemIdsDrop);
            SerializationHelper.DeserializeStringList(stream, AdditionalMonsterIdsDrop);

            int paramsCountFromDeserialize = stream.ReadInt32();
            this.CustomParameters.Clear();
            for (int i = 0; i < paramsCountFromDeserialize; i++)
            {
                // C# evaluates arguments left to right, so the key string is read before the
                // value. Add throws if the stream holds the same key twice.
                this.CustomParameters.Add(stream.ReadString(), stream.ReadString());
            }
        }

        #endregion
    }
}
