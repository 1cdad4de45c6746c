/*
 * Picks and generates item drops from the global item records. Randomize builds a weighted pool of
 * primary item ids, filtered by tech level, a caller predicate and category weights, then draws
 * one id from it. The two GenerateItems overloads spend a point total on item prices: one by
 * uniform random picks from a given id list, the other by splitting points between space-object
 * and station category pools and passing each to DropManager.DropWithLimit. DespawnItems removes
 * items of chosen classes within a point budget, and AddNewItemsAtStation puts faction trade
 * items, weighted by station type, into station storage.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public static class ItemDropSystem
    {
        /// <summary>
        /// Shared by Randomize and AddNewItemsAtStation, which both clear it before filling it, so
        /// their calls must not interleave.
        /// </summary>
        private static readonly WeightedList<string> _weightedList = new WeightedList<string>();
        /// <summary>
        /// Scratch buffer for AddNewItemsAtStation's trade drop records; it is cleared at the start
        /// of each call.
        /// </summary>
        private static readonly List<ContentDropRecord> _dropCache = new List<ContentDropRecord>();
        private const string FACTION_TAG = "Faction";

        /// <summary>
        /// Returns a random primary record id, or null when no item passes the filters. An item's
        /// weight is the getWeight result (0 when getWeight is null) plus its category weight.
        /// Example: whitelist {Faction: 2, Ammo: 5}, and the item has factionTag and Ammo among its
        /// categories, so categoriesWeight = max(2, 5) = 5. Without a whitelist categoriesWeight
        /// stays 0.
        /// </summary>
        public static string Randomize(
            System.Func<CompositeItemRecord, bool> condition = null,
            System.Func<CompositeItemRecord, float> getWeight = null,
            System.Func<string> conditionDebugOutput = null,
            Dictionary<string, float> categoriesWhitelist = null,
            int techLevelLimit = -1,
            string factionTag = ""
        )
        {
            _weightedList.Clear();

            foreach (BasePickupItemRecord record in Data.Items.Records)
            {
                float weight = 0;

                // Only composite records whose id lacks "_custom" are considered, and the id added
                // to the pool is the primary record's id, not the composite's.
                if (record is CompositeItemRecord compositeItemRecord
                    && !record.Id.Contains("_custom"))
                {
                    var primaryRecord = compositeItemRecord.PrimaryRecord as ItemRecord;
                    if (primaryRecord != null)
                    {
                        // -1 disables the cap; with a limit of 3, items of TechLevel 4 and above
                        // are skipped.
                        if (techLevelLimit != -1)
                        {
                            if (primaryRecord.TechLevel > techLevelLimit)
                            {
                                continue;
                            }
                        }

                        if (condition == null || condition.Invoke(compositeItemRecord))
                        {
                            if (getWeight != null)
                            {
                                weight += getWeight.Invoke(compositeItemRecord);
                            }

                            float categoriesWeight = 0;

                            if (categoriesWhitelist != null)
                            {
                                bool valid = false;
                                // The "Faction" whitelist key applies when the item carries the
                                // caller's factionTag category, so one entry weights whichever
                                // faction tag is passed in.
                                if (categoriesWhitelist.TryGetValue(FACTION_TAG, out var f)
                                    && primaryRecord.Categories.Contains(factionTag))
                                {
                                    valid = true;
                                    categoriesWeight = Mathf.Max(categoriesWeight, f);
                                }

                                // Matching categories combine by maximum, not by sum, so an item
                                // in several whitelisted categories gets only the highest weight.
                                foreach (string itemCategory in primaryRecord.Categories)
                                {
                                    if (categoriesWhitelist.TryGetValue(itemCategory, out var itemWeight))
                                    {
                                        valid = true;
                                        categoriesWeight = Mathf.Max(categoriesWeight, itemWeight);
                                    }
                                }

                                // With a whitelist, an item with no whitelisted category is left
                                // out entirely rather than kept at weight zero.
                                if (!valid)
                                {
                                    continue;
                                }
                            }

                            _weightedList.Add(primaryRecord.Id, weight + categoriesWeight);
                        }
                    }
                }
            }

            if (_weightedList.Count == 0)
            {
                return null;
            }

            _weightedList.TryRandomize(out var result);
            // Clearing after the draw leaves the shared list empty for its next user.
            _weightedList.Clear();
            return result;
        }

        /// <summary>
        /// Spends totalItemPoints by repeatedly picking a uniformly random id among those still
        /// affordable; the same id can be picked more than once. Example: prices {a: 3, b: 5},
        /// budget 8: pick b, budget 3; b is now removed (5 &gt; 3); pick a, budget 0; a is removed
        /// and the loop ends. A duplicate id in itemsIds makes Dictionary.Add throw.
        /// </summary>
        public static List<GeneratedItemData> GenerateItems(
            ItemsPrices itemsPrices, 
            List<string> itemsIds,
            int totalItemPoints
        )
        {
            var res = new List<GeneratedItemData>();
            
            // Both pooled collections are taken from Unity's CollectionPool and handed back before
            // returning.
            var collection = CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Get();
            var removeList = CollectionPool<List<string>, string>.Get();
           
            foreach (var id in itemsIds)
            {
                // This cached price only decides eligibility; the price is read again when an id
                // is picked.
                collection.Add(id, itemsPrices.GetPrice(id));
            }
            
            do
            {
                removeList.Clear();
                // Ids priced above the remaining budget, or whose rounded charge is 0, are dropped
                // each pass. Removing zero-charge items stops the loop from ever ending. Removed ids
                // do not come back, because the budget only shrinks.
                foreach (var item in collection)
                {
                    if (item.Value > totalItemPoints || Mathf.RoundToInt(item.Value) == 0)
                    {
                        removeList.Add(item.Key);
                    }
                }
                foreach (var removeKey in removeList)
                {
                    collection.Remove(removeKey);
                }
                
                removeList.Clear();
                // Keys are copied into the reused list so that one random element can be taken
                // from an indexable list.
                removeList.AddRange(collection.Keys);

                var itemId = removeList.RandomElement();
                // A null id means no affordable id is left, which ends the loop.
                if (itemId == null)
                {
                    break;
                }

                var itemPoints = itemsPrices.GetPrice(itemId);
                // Eligibility compares the unrounded price with the budget, while the charge is
                // rounded: a price of 2.4 costs 2 points. Points keeps the unrounded price.
                totalItemPoints -= Mathf.RoundToInt(itemPoints);
                res.Add(new GeneratedItemData()
                {
                    ItemId = itemId,
                    Points = itemPoints
                });
                
            } while (collection.Count > 0);
            
            CollectionPool<Dictionary<string, float>, KeyValuePair<string, float>>.Release(collection);
            CollectionPool<List<string>, string>.Release(removeList);
            
            return res;
        }

        /// <summary>
        /// Walks targetList from the end so that RemoveAt does not shift entries not yet visited.
        /// Removes items whose class is in filterClasses while their price fits the remaining
        /// budget, subtracting the rounded price each time. Example: budget 5, list [weapon 3,
        /// weapon 4], Weapon filtered: 4 is removed, leaving 1, and then 3 &gt; 1 is kept. Entries
        /// without a composite record and an ItemRecord primary are kept.
        /// </summary>
        public static void DespawnItems(
            ItemsPrices itemsPrices,
            List<GeneratedItemData> targetList,
            List<ItemClass> filterClasses,
            int totalItemPoints
        )
        {
            for (var i = targetList.Count - 1; i >= 0; i--)
            {
                if (Data.Items.GetRecord(targetList[i].ItemId) is not CompositeItemRecord compositeItemRecord)
                {
                    continue;
                }

                if (compositeItemRecord.PrimaryRecord is not ItemRecord itemRecord)
                {
                    continue;
                }

                var points = itemsPrices.GetPrice(targetList[i].ItemId);
                if (filterClasses.Contains(itemRecord.ItemClass) && points <= totalItemPoints)
                {
                    totalItemPoints -= Mathf.RoundToInt(points);
                    targetList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Splits totalItemPoints by the station's SpaceObjectItemDropPercent: with 100 points and
        /// 0.3, space-object items get 30 and station items 70. Points left over from the space
        /// draw are added to the station budget, and what the station draw leaves is returned in
        /// pointsRemains. Space items come first in the result.
        /// </summary>
        public static List<GeneratedItemData> GenerateItems(
            ItemsPrices itemsPrices,
            Station station,
            Faction victim,
            int techLevelItemBonus,
            int totalItemPoints,
            out float pointsRemains,
            int techLevel)
        {
            List<GeneratedItemData> res = new List<GeneratedItemData>();

            var stationType = Data.StationTypes.GetRecord(station.Record.StationType);
            SpaceObjectRecord spaceObjectRecord;
            if (string.IsNullOrEmpty(station.SpaceObjectId))
            {
                // Stations without a SpaceObjectId fall back to the first space object with the
                // same BramfaturaId.
                spaceObjectRecord = Data.SpaceObjects.Records.FirstOrDefault(s => s.BramfaturaId == station.BramfaturaId);
            }
            else
            {
                spaceObjectRecord = Data.SpaceObjects.GetRecord(station.SpaceObjectId);
            }

            float spaceObjectPoints = totalItemPoints * station.Record.SpaceObjectItemDropPercent;
            float stationPoints = totalItemPoints - spaceObjectPoints;
            
            #region Prepare item drop categories

            var sobjectCategories = spaceObjectRecord.ItemDropCategories;

            var factionCategories = new List<string>();
            // The station pool takes categories from both the station type and the victim faction.
            factionCategories.AddRange(stationType.ItemDropCategories);
            factionCategories.AddRange(victim.Record.ItemDropCategories);

            #endregion

            #region Filter items

            var spaceObjectItemRecords = new HashSet<ItemRecord>();
            var stationItemRecords = new HashSet<ItemRecord>();

            foreach (var r in Data.Items.Records)
            {
                if (r is not CompositeItemRecord compositeItemRecord)
                {
                    continue;
                }
                
                if (r.Id.Contains("_custom"))
                {
                    continue;
                }

                var ir = compositeItemRecord.GetRecord<ItemRecord>();

                // The tech cap is the given techLevel raised by techLevelItemBonus.
                if (ir.TechLevel > (techLevel + techLevelItemBonus))
                {
                    continue;
                }

                bool contains = false;
                bool containsSpace = false;
                foreach (var cat in ir.Categories)
                {
                    if (factionCategories.Contains(cat))
                    {
                        contains = true;
                    }

                    if (sobjectCategories.Contains(cat))
                    {
                        containsSpace = true;
                    }
                }

                // An item matching both category lists goes into both sets.
                if (contains)
                {
                    stationItemRecords.Add(ir);
                }

                if (containsSpace)
                {
                    // Forbidden item classes of the space object only exclude items that do not
                    // also match station or faction categories; items matching both still enter
                    // the space pool.
                    if (!contains)
                    {
                        // can't use this item, space
                        var forbiddenSpace = false;
                        foreach (var itemClass in spaceObjectRecord.ForbiddenItemClasses)
                        {
                            if (ir.ItemClass == itemClass)
                            {
                                forbiddenSpace = true;
                                break;
                            }
                        }

                        if (forbiddenSpace)
                        {
                            continue;
                        }
                    }

                    spaceObjectItemRecords.Add(ir);
                }
            }

            // The HashSets hold each record once; list order follows set enumeration, not record
            // order.
            var spaceObjectItemRecordsList = spaceObjectItemRecords.ToList();
            var stationItemRecordsList = stationItemRecords.ToList();

            #endregion

            List<ContentDropRecord> dropItemsSpace = PrepareItemDropRecords(
                spaceObjectItemRecordsList,
                itemsPrices
            );
            List<ContentDropRecord> dropItemsStation = PrepareItemDropRecords(
                stationItemRecordsList,
                itemsPrices
            );

            var contentItemsSpace = DropManager.DropWithLimit(
                dropItemsSpace,
                ref spaceObjectPoints
            );
            // Whatever DropWithLimit leaves in spaceObjectPoints is moved into the station budget
            // before the station draw.
            stationPoints += spaceObjectPoints;
            spaceObjectPoints = 0;

            var contentItems = DropManager.DropWithLimit(
                dropItemsStation,
                ref stationPoints
            );

            pointsRemains = stationPoints;
            // PrepareItemDropRecords puts exactly one id in each record, so ContentIds[0] is the
            // item.
            foreach (var c in contentItemsSpace)
            {
                res.Add(new GeneratedItemData()
                {
                    ItemId = c.ContentIds[0], 
                    Points = c.Points
                });
            }
            
            foreach (var c in contentItems)
            {
                res.Add(new GeneratedItemData()
                {
                    ItemId = c.ContentIds[0],
                    Points = c.Points
                });
            }

            return res;
        }

        /// <summary>
        /// Gathers the owner faction's chip, equipment and consumable trade items at its current
        /// tech level, weights each by the station type, then draws
        /// Data.Global.StationAddFactionItemsNumber items into station storage. Weight is the item
        /// class weight, multiplied for weapons by the weapon class weight and for armor by the
        /// armor class weight. Example: Weapon weight 2 and weapon class weight 0.5 give 1. A
        /// weapon or armor whose subclass has no entry keeps the plain item class weight.
        /// </summary>
        public static void AddNewItemsAtStation(
            Factions factions, 
            Station station,
            SpaceTime spaceTime
            )
        {
            var stationType = Data.StationTypes.GetRecord(station.Record.StationType);
            var owner = factions.Get(station.OwnerFactionId);
            var techLevel = owner.CurrentTechLevel;

            _dropCache.Clear();
            _dropCache.AddRange(Data.FactionDrop.GetTradeItems(
                    owner,
                    techLevel,
                    FactionDropCollection.TradeItemsFor.Chips
                )
            );
            _dropCache.AddRange(
                Data.FactionDrop.GetTradeItems(
                    owner,
                    techLevel,
                    FactionDropCollection.TradeItemsFor.Equipment
                )
            );
            _dropCache.AddRange(
                Data.FactionDrop.GetTradeItems(
                    owner,
                    techLevel,
                    FactionDropCollection.TradeItemsFor.Consumables
                )
            );
            
            // The list is not cleared after the draws; the next user clears it before use.
            _weightedList.Clear();

            foreach (var item in _dropCache)
            {
                foreach (var id in item.ContentIds)
                {
                    float weight = 0;
                    
                    if (Data.Items.GetRecord(id) is not CompositeItemRecord compositeItemRecord)
                    {
                        continue;
                    }
                    
                    var itemRecord = compositeItemRecord.GetRecord<ItemRecord>();

                    if (itemRecord == null)
                    {
                        continue;
                    }

                    // Items whose class has no entry in the station type's table are left out of
                    // the pool.
                    if (stationType.FactionItemClassWeight.TryGetValue(itemRecord.ItemClass, out weight))
                    {
                        if (itemRecord.ItemClass == ItemClass.Weapon)
                        {
                            var weaponRecord = compositeItemRecord.GetRecord<WeaponRecord>();
                            if (weaponRecord != null &&
                                stationType.FactionWeaponClassWeight.TryGetValue(weaponRecord.WeaponClass,
                                    out var w))
                            {
                                weight *= w;
                            }
                        }
                        else if (itemRecord.ItemClass == ItemClass.Armor)
                        {
                            var armorRecord = compositeItemRecord.GetRecord<ArmorRecord>();
                            if (armorRecord != null &&
                                stationType.FactionArmorClassWeight.TryGetValue(armorRecord.ArmorClass, out var w))
                            {
                                weight *= w;
                            }
                        }


                        _weightedList.Add(id, weight);
                    }
                }
            }

            // The error is logged only for stations with a SpaceObjectId; other stations return
            // without a message.
            if (_weightedList.Count == 0)
            {
                if (!string.IsNullOrEmpty(station.SpaceObjectId))
                {
                    Debug.LogError(
                        $"Failed generate random items for station {station.Id}, faction owner {owner.Id}, tech level {owner.CurrentTechLevel}. No items in weighted list.");
                }
                return;
            }

            for (int i = 0; i < Data.Global.StationAddFactionItemsNumber; i++)
            {
                // A failed draw is skipped rather than retried, so fewer items than the configured
                // number can be added.
                if (!_weightedList.TryRandomize(out var itemRId))
                {
                    continue;
                }

                var item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(itemRId);
                StationSystem.AddItemToStationStorage(
                    spaceTime,
                    factions,
                    station,
                    item
                );
            }
        }

        /// <summary>
        /// Builds one drop record per non-null item. Points is the ItemsPrices override when one
        /// exists, otherwise the record price. Weight = ItemDropWeightConst × ItemDropIncrementCoef
        /// × ln(ItemDropScaleCoef × price + ItemDropPriceLogCoef), using Mathf.Log's natural
        /// logarithm. Example: with all coefficients 1 and price 9, the weight is ln 10 ≈ 2.30.
        /// </summary>
        private static List<ContentDropRecord> PrepareItemDropRecords(List<ItemRecord> items, ItemsPrices itemsPrices)
        {
            var drops = new List<ContentDropRecord>();
            
            foreach (var itemRecord in items)
            {
                if (itemRecord == null)
                {
                    continue;
                }

                var price = itemRecord.Price;

                if (itemsPrices.Prices.TryGetValue(itemRecord.Id, out var recordPrice))
                {
                    price = recordPrice;
                }

                var itemDropIncrementCoef = Data.Global.ItemDropIncrementCoef *
                                            Mathf.Log(Data.Global.ItemDropScaleCoef * price +
                                                      Data.Global.ItemDropPriceLogCoef);

                drops.Add(new ContentDropRecord()
                {
                    ContentIds = new List<string>() { itemRecord.Id },
                    Weight = Data.Global.ItemDropWeightConst * itemDropIncrementCoef,
                    Points = price,
                    TechLevel = itemRecord.TechLevel
                });
            }

            return drops;
        }
    }
}
