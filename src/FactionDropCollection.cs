/*
 * Indexes drop records by table key and tech level and returns the list for a faction's level.
 * AddRecord builds the index: each key gets one list per tech level, from 0 to the global maximum.
 * A record goes into every list from its own TechLevel upward, so each level's list already holds
 * all lower-level records. GetTradeItems builds the key from a faction id (or General) and a
 * reward table id, then caps the level by reputation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace MELLAFEN
{
    public class FactionDropCollection
    {
        /// <summary>
        /// Drop id used instead of the faction id for the two general categories.
        /// </summary>
        private const string GENERAL_DROP_ID = "General";
        /// <summary>
        /// Maps a key to tech levels and then to records, and each level's list also contains every
        /// lower-level record.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, List<ContentDropRecord>>> _recordsByFactions;
        public readonly Dictionary<FactionDropCollection.TradeItemsFor, string> RewardCategoryToTableIds;
        public Dictionary<int, List<ContentDropRecord>> GetRawData(string tableId)
        {
            // Returns null for an unknown table id.
            return this._recordsByFactions.GetValueOrDefault(tableId);
        }
        public List<ContentDropRecord> GetTradeItems(Faction faction, FactionDropCollection.TradeItemsFor tradeItemsFor, bool lockByReputation = true)
        {
            return this.GetTradeItems(faction, faction.CurrentTechLevel, tradeItemsFor, lockByReputation);
        }
        /// <summary>
        /// Reputation bands: below -74 gives 0, below 0 gives 1, below 25 gives 2, below 49 gives
        /// 4, below 74 gives 6 and below 100 gives 8. A reputation of 100 or more keeps the global
        /// maximum. Example: reputation 30 allows level 4.
        /// </summary>
        public int GetTechLevelLimit(Faction faction)
        {
            int maxTechLevel = Data.Global.MaxTechLevel;
            if (faction.PlayerReputation < -74f)
                maxTechLevel = 0;
            else if (faction.PlayerReputation < 0f)
                maxTechLevel = 1;
            else if (faction.PlayerReputation < 25f)
                maxTechLevel = 2;
            else if (faction.PlayerReputation < 49f)
                maxTechLevel = 4;
            else if (faction.PlayerReputation < 74f)
                maxTechLevel = 6;
            else if (faction.PlayerReputation < 100f)
                maxTechLevel = 8;
            return maxTechLevel;
        }
        public List<ContentDropRecord> GetTradeItems(Faction faction, int techLevel, FactionDropCollection.TradeItemsFor tradeItemsFor, bool lockByReputation = true)
        {
            // Without the reputation lock, only the global maximum limits the level.
            int techLevelLimit = Data.Global.MaxTechLevel;
            string dropId = faction.Id;
            if (lockByReputation)
            {
                techLevelLimit = this.GetTechLevelLimit(faction);
            }
            if (tradeItemsFor == FactionDropCollection.TradeItemsFor.GeneralEquipment || tradeItemsFor == FactionDropCollection.TradeItemsFor.GeneralConsumables)
            {
                dropId = FactionDropCollection.GENERAL_DROP_ID;
            }
            // An unmapped category uses an empty table id, giving a key that ends in an
            // underscore.
            string tableId = (this.RewardCategoryToTableIds.ContainsKey(tradeItemsFor) ? this.RewardCategoryToTableIds[tradeItemsFor] : string.Empty);
            // Example: faction "X" asking for Equipment looks up "X_rewardEquipment", while
            // GeneralEquipment looks up "General_rewardEquipment".
            string key = dropId + "_" + tableId;
            Dictionary<int, List<ContentDropRecord>> dictionary;
            if (this._recordsByFactions.TryGetValue(key, out dictionary))
            {
                // Uses the smaller of the requested level and the cap. techLevel must be 0 or
                // more, since only levels 0 to the maximum have lists. The stored list itself is
                // returned, so changing it changes the index.
                return dictionary[Mathf.Min(techLevelLimit, techLevel)];
            }
            // A key with no records gets a fresh empty list.
            return new List<ContentDropRecord>();
        }
        public void AddRecord(string currentHeader, ContentDropRecord record)
        {
            // Strips the header prefix, and the rest of the header becomes the key.
            string key = currentHeader.Replace("factiondrop_", string.Empty);
            if (!this._recordsByFactions.ContainsKey(key))
            {
                // The capacity of 10 is only an initial size, and the loop adds MaxTechLevel + 1
                // levels.
                this._recordsByFactions[key] = new Dictionary<int, List<ContentDropRecord>>(10);
                for (int level = 0; level <= Data.Global.MaxTechLevel; level++)
                {
                    this._recordsByFactions[key].Add(level, new List<ContentDropRecord>());
                }
            }
            // A record with TechLevel 2, when the maximum is 8, goes into lists 2 through 8.
            for (int level = record.TechLevel; level <= Data.Global.MaxTechLevel; level++)
            {
                this._recordsByFactions[key][level].Add(record);
            }
        }
        public FactionDropCollection()
        {
            this._recordsByFactions = new Dictionary<string, Dictionary<int, List<ContentDropRecord>>>();
            var tableIds = new Dictionary<FactionDropCollection.TradeItemsFor, string>();
            tableIds.Add(FactionDropCollection.TradeItemsFor.Equipment, "rewardEquipment");
            tableIds.Add(FactionDropCollection.TradeItemsFor.Chips, "rewardChips");
            tableIds.Add(FactionDropCollection.TradeItemsFor.Consumables, "rewardConsumables");
            // The general categories reuse their specific counterparts' table ids, and only the
            // drop id differs.
            tableIds.Add(FactionDropCollection.TradeItemsFor.GeneralEquipment, "rewardEquipment");
            tableIds.Add(FactionDropCollection.TradeItemsFor.GeneralConsumables, "rewardConsumables");
            this.RewardCategoryToTableIds = tableIds;
        }
        public enum TradeItemsFor
        {
            Equipment,
            Chips,
            Consumables,
            GeneralEquipment,
            GeneralConsumables
        }
    }
}
