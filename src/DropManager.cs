using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Serialized fields back the read-only interface properties so weights can be set in the
    /// inspector.
    /// </summary>
    public abstract class DroppableInfo : IDroppableInfo
    {
        public float weight;
        public float points;

        public float Weight => weight;
        public float Points => points;
    }

    public static class DropManager
    {
        /// <summary>
        /// Integer variant; with total weight 0 Range returns 0 and the loop picks the first
        /// positive weight or falls back to 0.
        /// </summary>
        public static int GetWeightedIndex(int[] weights)
        {
            // Step 1: Calculate the total weight
            int totalWeight = 0;
            for (int i = 0; i < weights.Length; i++)
            {
                totalWeight += weights[i];
            }

            // Step 2: Generate a random number within the total weight range
            int randomWeight = UnityEngine.Random.Range(0, totalWeight);

            // Step 3: Iterate through the array to find the corresponding weighted index
            for (int i = 0; i < weights.Length; i++)
            {
                // Example: weights 2,3,5 give total 10; roll 4 skips index 0 (4-2=2) and returns
                // index 1 since 2<3.
                if (randomWeight < weights[i])
                {
                    return i; // Return the weighted index
                }
                else
                {
                    randomWeight -= weights[i];
                }
            }

            // Edge case: If the weighted index is not found, return 0
            return 0;
        }

        /// <summary>
        /// Items for which ignoreCondition returns true get no share of the weight and are never
        /// chosen.
        /// </summary>
        public static T GenerateDrop<T>(List<Tuple<float, T>> items, Func<T, bool> ignoreCondition = null)
        {
            if (items.Count == 0)
            {
                return default;
            }

            // This is how we calculate our drop chance. Firstly, we get the sum of the drop weights of all items
            float totalWeight = 0;
            foreach (var item in items)
            {
                if (ignoreCondition == null || !ignoreCondition(item.Item2))
                {
                    totalWeight += item.Item1;
                }
            }

            // Unity randomizer is inclusive at minValue and exclusive at maxValue, so if the total weight of all items is 203,
            // the randomizer will most likely output a value between 0 and 203. This number is going to be what will most likely
            // be selected from all of the drops in this drop table over a long enough period (1000000 times or so)
            float randomValue = UnityEngine.Random.Range(0f, totalWeight);

            // This is just a value to count up from 0 as we go through the drops. We need this because we need to exactly identify
            // which drop is selected by the random value.
            float weightCounterUp = 0;

            foreach (var item in items)
            {
                if (ignoreCondition != null && ignoreCondition(item.Item2))
                {
                    continue;
                }

                weightCounterUp += item.Item1;
                // Strict less-than so an item of weight 0 can never be chosen unless reached by
                // the fallback.
                if (randomValue < weightCounterUp)
                {
                    return item.Item2;
                }
            }

            //This is a failsafe return in case nothing gets returned (avoids returning null unless there are actually no drops!)
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (ignoreCondition != null && ignoreCondition(items[i].Item2))
                {
                    continue;
                }

                return items[i].Item2;
            }

            return default;
        }


        /// <summary>
        /// Without an ignore filter; falls back to the last item when rounding leaves no match.
        /// </summary>
        public static T GenerateDrop<T>(List<T> items) where T : IDroppableInfo
        {
            if (items.Count == 0)
            {
                return default;
            }

            // This is how we calculate our drop chance. Firstly, we get the sum of the drop weights of all items
            float totalWeight = 0;
            foreach (var item in items)
            {
                totalWeight += item.Weight;
            }

            // Unity randomizer is inclusive at minValue and exclusive at maxValue, so if the total weight of all items is 203,
            // the randomizer will most likely output a value between 0 and 203. This number is going to be what will most likely
            // be selected from all of the drops in this drop table over a long enough period (1000000 times or so)
            float randomValue = UnityEngine.Random.Range(0f, totalWeight);

            // This is just a value to count up from 0 as we go through the drops. We need this because we need to exactly identify
            // which drop is selected by the random value.
            float weightCounterUp = 0;

            for (int i = 0; i < items.Count; i++)
            {
                weightCounterUp += items[i].Weight;
                if (randomValue < weightCounterUp)
                {
                    return items[i];
                }
            }

            //This is a failsafe return in case nothing gets returned (avoids returning null unless there are actually no drops!)
            return items[items.Count - 1];
        }

        public static T GenerateDrop<T>(Dictionary<T, float> items)
        {
            if (items.Count == 0)
            {
                return default;
            }

            // This is how we calculate our drop chance. Firstly, we get the sum of the drop weights of all items
            float totalWeight = 0;
            foreach (var item in items)
            {
                totalWeight += item.Value;
            }

            // Unity randomizer is inclusive at minValue and exclusive at maxValue, so if the total weight of all items is 203,
            // the randomizer will most likely output a value between 0 and 203. This number is going to be what will most likely
            // be selected from all of the drops in this drop table over a long enough period (1000000 times or so)
            float randomValue = UnityEngine.Random.Range(0f, totalWeight);

            // This is just a value to count up from 0 as we go through the drops. We need this because we need to exactly identify
            // which drop is selected by the random value.
            float weightCounterUp = 0;
            var lastIndex = default(T);
            // Dictionary enumeration order sets which key owns each range, so the same roll may
            // map to different keys if the insertion history differs.
            foreach (var item in items)
            {
                lastIndex = item.Key;
                weightCounterUp += item.Value;
                if (randomValue < weightCounterUp)
                {
                    return item.Key;
                }
            }

            return lastIndex;
        }

        /// <summary>
        /// Repeatedly draws items affordable within the remaining points, deducting each cost,
        /// until none fit or the count limit is reached.
        /// </summary>
        public static List<T> DropWithLimit<T>(List<T> dropCollection, ref float pointsLimit, int countLimit = -1) where T : IDroppableInfo
        {
            var resultCollection = new List<T>();

            var tupleItems = new List<Tuple<float, T>>();

            // With countLimit at or below zero, drawing an item that costs no points ends the
            // loop.
            do
            {
                tupleItems.Clear();
                for (int i = 0; i < dropCollection.Count; i++)
                {
                    if (dropCollection[i].Points <= pointsLimit)
                    {
                        tupleItems.Add(new Tuple<float, T>(dropCollection[i].Weight, dropCollection[i]));
                    }
                }

                if (tupleItems.Count == 0)
                {
                    break;
                }

                var winnerItem = GenerateDrop(tupleItems);

                resultCollection.Add(winnerItem);
                // The ref parameter returns the leftover budget to the caller.
                pointsLimit -= winnerItem.Points;
                if (countLimit <= 0 && winnerItem.Points <= 0)
                {
                    break;
                }
            } while (countLimit <= 0 || resultCollection.Count != countLimit);

            return resultCollection;
        }

        /// <summary>
        /// Same as above but fills a caller-owned list, clearing it first, to avoid allocating a
        /// result list.
        /// </summary>
        public static List<T> DropWithLimit<T>(List<T> dropCollection, List<T> result, ref float pointsLimit, int countLimit = -1) where T : IDroppableInfo
        {
            var tupleItems = new List<Tuple<float, T>>();
            result.Clear();
            do
            {
                tupleItems.Clear();
                for (int i = 0; i < dropCollection.Count; i++)
                {
                    if (dropCollection[i].Points <= pointsLimit)
                    {
                        tupleItems.Add(new Tuple<float, T>(dropCollection[i].Weight, dropCollection[i]));
                    }
                }

                if (tupleItems.Count == 0)
                {
                    break;
                }

                var winnerItem = GenerateDrop(tupleItems);

                result.Add(winnerItem);
                pointsLimit -= winnerItem.Points;
                if (countLimit <= 0 && winnerItem.Points <= 0)
                {
                    break;
                }
            } while (countLimit <= 0 || result.Count != countLimit);

            return result;
        }
    }
}
