/*
 * Builds enemy units for a faction from location drop tables, either by spending a point budget or
 * by drawing a fixed number of units. Both entry points clamp the tech level and filter candidate
 * UnitDropRecords through GetUnitVariants. They then turn each chosen record into a Unit via
 * GenerateUnit, which rolls the group size, an optional leader and the members. The IgnoreImmobile
 * condition runs through every stage: it removes records that cannot form an all-mobile group and
 * is passed to each mob-class draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public static class UnitGenerationSystem
    {
        public static List<Unit> GenerateUnitsByPoints(
            Statistics statistics, 
            Difficulty difficulty, 
            List<string> locationIds,
            string factionId,
            float totalPoints,
            int techLevel,
            UnitGenerationConditions conditions = default)
        {
            // Clamping to 1..MaxTechLevel means a caller passing 0 or a negative level still gets
            // level 1 records, and the clamped value is what every unit stores as its
            // TechLevelLimit.
            techLevel = Mathf.Clamp(techLevel, 1, Data.Global.MaxTechLevel);

            var result = new List<Unit>();

            List<UnitDropRecord> unitVariants = GetUnitVariants(locationIds, factionId, techLevel, conditions);
            // DropWithLimit picks the records to spawn against the point budget held in
            // totalPoints; each returned record yields exactly one unit.
            List<UnitDropRecord> list = DropManager.DropWithLimit(unitVariants, ref totalPoints);
            using (List<UnitDropRecord>.Enumerator enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    UnitDropRecord current = enumerator.Current;
                    Unit unit = UnitGenerationSystem.GenerateUnit(statistics, difficulty, current, factionId, techLevel, conditions);
                    unit.IsQuestGroup = conditions.IsQuestGroup;
                    unit.IsEventGroup = conditions.IsEventGroup;
                    unit.TechLevelLimit = techLevel;
                    result.Add(unit);
                }
            }
            return result;
        }

        public static List<Unit> GenerateUnitsByCount(
            Statistics statistics, 
            Difficulty difficulty, 
            List<string> locationIds,
            string factionId,
            int unitsCount,
            int techLevel,
            UnitGenerationConditions conditions = default)
        {
            techLevel = Mathf.Clamp(techLevel, 1, Data.Global.MaxTechLevel);

            var result = new List<Unit>();

            List<UnitDropRecord> unitVariants = GetUnitVariants(locationIds, factionId, techLevel, conditions);

            // Each iteration draws independently from the same variants, so a record can be picked
            // several times; a count of zero or less returns an empty list.
            for (int i = 0; i < unitsCount; i++)
            {
                UnitDropRecord current = DropManager.GenerateDrop(unitVariants);
                Unit unit = UnitGenerationSystem.GenerateUnit(statistics, difficulty, current, factionId, techLevel, conditions);
                unit.IsQuestGroup = conditions.IsQuestGroup;
                unit.IsEventGroup = conditions.IsEventGroup;
                unit.TechLevelLimit = techLevel;
                result.Add(unit);
            }

            return result;
        }

        public static Unit GenerateUnit(Statistics statistics, Difficulty difficulty, UnitDropRecord record, string factionId, int techLevelLimit, UnitGenerationConditions conditions = default)
        {
            var result = new Unit();

            // Group size comes from the progression table, fed with the number of completed
            // missions, a random roll from the record's UnitSize range and the difficulty; a
            // result of zero leaves Members empty.
            int num = Data.ProgressionDifficulty.GetMaxCreaturesGroupSize(statistics.GetStatistic(StatisticType.TotalMissionsComplete), record.UnitSize.RandomValue, difficulty);
            // An empty id means no leader; it stays empty when the record has no leader entries or
            // when the leader draw yields "none".
            result.LeaderMobClassId = string.Empty;
            result.Points = record.Points;
            result.FactionId = factionId;
            result.TechLevelLimit = techLevelLimit;
            if (record.LeaderSpawn.Count > 0)
            {
                // The predicate is true only for immobile classes while IgnoreImmobile is set;
                // with the flag off it is false for every class.
                string text = DropManager.GenerateDrop(record.LeaderSpawn, a => conditions.IgnoreImmobile && !IsMobileMobClass(a));
                if (text != "none")
                {
                    result.LeaderMobClassId = text;
                }
            }
            for (int i = 0; i < num; i++)
            {
                result.Members.Add(DropManager.GenerateDrop(record.MobClasses, a => conditions.IgnoreImmobile && !IsMobileMobClass(a)));
            }

            return result;
        }

        private static List<UnitDropRecord> GetUnitVariants(List<string> locationIds, string factionId, int techLevel, UnitGenerationConditions conditions = default)
        {
            var result = new List<UnitDropRecord>();
            // Records are gathered without duplicate checks, so a record returned for more than
            // one location is added once per location.
            foreach (var locationId in locationIds)
            {
                var records = Data.LocationUnitDrop.Get(locationId);
                foreach (var record in records)
                {
                    if (record.TechLevel > techLevel)
                        continue;
                    // With IgnorePrevTechLevels only records at exactly the clamped level pass;
                    // otherwise any level up to it does.
                    if (conditions.IgnorePrevTechLevels && record.TechLevel != techLevel)
                        continue;

                    // A record with an empty AllowedFactions list accepts any faction, and an
                    // empty or null factionId skips this filter entirely.
                    if (!string.IsNullOrEmpty(factionId) && !record.AllowedFactions.Contains(factionId) && record.AllowedFactions.Count > 0)
                        continue;

                    if (conditions.IgnoreImmobile && !CanBeMobileOnly(record))
                        continue;
                    
                    result.Add(record);
                }
            }

            return result;
        }

        /// <summary>
        /// True when the record can produce a group with no immobile creatures: at least one mobile
        /// member class, and either no leader entries or at least one real leader entry that is
        /// mobile.
        /// </summary>
        private static bool CanBeMobileOnly(UnitDropRecord record)
        {
            bool hasMobile = false;
            bool hasLeaderSpawn = record.LeaderSpawn.Count > 0;
            foreach (var other in record.MobClasses)
            {
                if(IsMobileMobClass(other.Item2))
                {
                    hasMobile = true;
                    break;
                }
            }
            if (hasMobile && !hasLeaderSpawn)
                return true;

            foreach (var tuple in record.LeaderSpawn)
            {
                // A "none" leader entry does not count here even though IsMobileMobClass accepts
                // it, so a record with mobile members whose only leader entry is "none" returns
                // false.
                if (tuple.Item2 != "none" && IsMobileMobClass(tuple.Item2) && hasMobile)
                    return true;
            }

            return false;
        }

        private static bool IsMobileMobClass(string id)
        {
            // "none" stands for an empty slot and so never blocks mobility.
            if (id == "none")
            {
                return true;
            }
            var mobClass = Data.MobClasses.GetRecord(id);
            // A mob class is immobile as soon as any one of its body types is marked Immobile.
            foreach (var bodyTypeId in mobClass.BodyTypes)
            {
                var bodyType = Data.BodyTypes.GetRecord(bodyTypeId);
                if (bodyType.Immobile)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
