using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Random pick and shuffle of a list, and the progression table's early-game caps: the row for the
    /// number of missions completed (the last row whose CompletedMissionNumber is reached) caps
    /// points, rooms and group sizes while the difficulty preset has SmoothProgression on.
    /// Also the lookups in the config tables that Data keeps as plain lists: each gives the first
    /// row that matches, or null when none does.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Default for an empty list.
        /// </summary>
        public static T RandomElement<T>(this IList<T> list)
        {
            return list.Count == 0 ? default : list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Puts the items in a random order in place.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        public static int GetMonsterSpawnPoints(this List<ProgressionDifficultyRecord> records, int missionsComplete, int limit, Difficulty difficulty)
        {
            var record = GetRecord(records, missionsComplete, difficulty);
            return record == null ? limit : UnityEngine.Mathf.Min(limit, record.MonsterPoints);
        }

        public static int GetItemSpawnPoints(this List<ProgressionDifficultyRecord> records, int missionsComplete, int limit, Difficulty difficulty)
        {
            var record = GetRecord(records, missionsComplete, difficulty);
            return record == null ? limit : UnityEngine.Mathf.Min(limit, record.ItemPoints);
        }

        public static int GetRoomsCount(this List<ProgressionDifficultyRecord> records, int missionsComplete, int count, Difficulty difficulty)
        {
            var record = GetRecord(records, missionsComplete, difficulty);
            return record == null ? count : UnityEngine.Mathf.Min(count, record.MaxRoomsPerFloor);
        }

        public static int GetMaxCreaturesGroupSize(this List<ProgressionDifficultyRecord> records, int missionsComplete, int size, Difficulty difficulty)
        {
            var record = GetRecord(records, missionsComplete, difficulty);
            return record == null ? size : UnityEngine.Mathf.Min(size, record.MaxCreaturesGroupSize);
        }

        public static float GetPlayerDodgeBonus(this List<ProgressionDifficultyRecord> records, int missionsComplete, Difficulty difficulty)
        {
            var record = GetRecord(records, missionsComplete, difficulty);
            return record == null ? 0f : record.PlayerDodgeBonus;
        }

        public static T GetById<T>(this List<T> records, string id) where T : ConfigTableRecord
        {
            return records.Find(r => r.Id == id);
        }

        public static ProcMissionRecord Get(this List<ProcMissionRecord> records, ProceduralMissionType type)
        {
            return records.Find(r => r.ProcMissionType == type);
        }

        /// <summary>
        /// The objectives row for a beneficiary and victim faction type, in that order.
        /// </summary>
        public static ProcMissionObjectiveRecord Get(this List<ProcMissionObjectiveRecord> records, FactionType beneficiary, FactionType victim)
        {
            return records.Find(r => r.BeneficiaryFactionType == beneficiary && r.VictimFactionType == victim);
        }

        public static MissionDifficultyRecord Get(this List<MissionDifficultyRecord> records, int difficultyRating)
        {
            return records.Find(r => r.DifficultyRating == difficultyRating);
        }

        public static PrizeByRatingRecord Get(this List<PrizeByRatingRecord> records, ProceduralMissionType type, int difficultyRating)
        {
            return records.Find(r => r.ProcMissionType == type && r.DifficultyRating == difficultyRating);
        }

        /// <summary>
        /// The production receipt of an item, found by the item it outputs.
        /// </summary>
        public static ItemProduceReceipt Get(this List<ItemProduceReceipt> records, string outputItemId)
        {
            return records.Find(r => r.OutputItem == outputItemId);
        }

        public static MagnumProjectPrice Get(this List<MagnumProjectPrice> records, MagnumProjectType projectType)
        {
            return records.Find(r => r.ProjectType == projectType);
        }

        /// <summary>
        /// Reads the parameter of that name when its value is of type T; false and default when
        /// there is none.
        /// </summary>
        public static bool TryGetValue<T>(this List<PerkParameter> parameters, string name, out T value)
        {
            foreach (var parameter in parameters)
            {
                if (parameter.Name != name)
                {
                    continue;
                }

                object parameterValue = parameter.ValType switch
                {
                    PerkParameter.ValueType.Int => parameter.IntVal,
                    PerkParameter.ValueType.Float => parameter.FloatVal,
                    PerkParameter.ValueType.Boolean => parameter.BoolVal,
                    _ => parameter.StrVal
                };
                if (parameterValue is T typedValue)
                {
                    value = typedValue;
                    return true;
                }
            }

            value = default;
            return false;
        }

        private static ProgressionDifficultyRecord GetRecord(List<ProgressionDifficultyRecord> records, int missionsComplete, Difficulty difficulty)
        {
            if (records == null || difficulty == null || !difficulty.Preset.SmoothProgression)
            {
                return null;
            }

            ProgressionDifficultyRecord result = null;
            foreach (var record in records)
            {
                if (record.CompletedMissionNumber <= missionsComplete &&
                    (result == null || record.CompletedMissionNumber >= result.CompletedMissionNumber))
                {
                    result = record;
                }
            }

            return result;
        }
    }
}
