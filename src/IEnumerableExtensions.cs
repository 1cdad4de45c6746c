/*
 * Random selection and minimum search over sequences, using UnityEngine.Random so results follow
 * Unity's global random state. The random methods copy the source first and clamp count to its
 * size. The plain variants sample with replacement, while the Unique variants remove each pick so
 * no position is chosen twice.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// As an iterator, nothing runs until the result is enumerated, and each enumeration copies
        /// the source and draws again. Items may repeat, e.g. [a, b] with count 2 can give a, a.
        /// </summary>
        public static IEnumerable<T> GetRandomItems<T>(this IEnumerable<T> enumerable, int count)
        {
            var currentList = enumerable.ToArray();
            count = Mathf.Min(currentList.Length, count);
            for (int i = 0; i < count; i++)
            {
                var index = UnityEngine.Random.Range(0, currentList.Length);
                yield return currentList[index];
            }
        }

        public static void GetRandomItems<T>(this IEnumerable<T> enumerable, int count, List<T> resultList)
        {
            var currentList = enumerable.ToArray();
            count = Mathf.Min(currentList.Length, count);
            for (int i = 0; i < count; i++)
            {
                var index = UnityEngine.Random.Range(0, currentList.Length);
                resultList.Add(currentList[index]);
            }
        }

        /// <summary>
        /// Removing each picked index guarantees distinct positions, but a value present twice in
        /// the source can still appear twice.
        /// </summary>
        public static IEnumerable<T> GetRandomUniqueItems<T>(this IEnumerable<T> enumerable, int count)
        {
            var currentList = enumerable.ToList();
            count = Mathf.Min(currentList.Count, count);
            for (int i = 0; i < count; i++)
            {
                var index = UnityEngine.Random.Range(0, currentList.Count);
                yield return currentList[index];
                currentList.RemoveAt(index);
            }
        }

        /// <summary>
        /// One static buffer serves every call of the list-filling unique overload. It is cleared
        /// at the start of each call and keeps its contents between calls.
        /// </summary>
        static List<object> _cachedList = new List<object>();

        public static void GetRandomUniqueItems<T>(this IEnumerable<T> enumerable, int count, List<T> resultList)
        {
            _cachedList.Clear();
            foreach (var value in enumerable)
            {
                _cachedList.Add(value);
            }

            count = Mathf.Min(_cachedList.Count, count);
            for (int i = 0; i < count; i++)
            {
                var index = UnityEngine.Random.Range(0, _cachedList.Count);
                resultList.Add((T)_cachedList[index]);
                _cachedList.RemoveAt(index);
            }
        }

        /// <summary>
        /// On an empty sequence First throws InvalidOperationException.
        /// </summary>
        public static T GetRandomItem<T>(this IEnumerable<T> enumerable)
        {
            return enumerable.GetRandomUniqueItems(1).First();
        }
        
        public static T GetMinItem<T>(this IEnumerable<T> enumerable, System.Func<T, int> getValue)
        {
            T minItem = default;
            var minValue = int.MaxValue;
            foreach (var item in enumerable)
            {
                var value = getValue.Invoke(item);
                // The strict comparison keeps the first of several equal minima. An empty sequence
                // returns default(T), and so does one whose values are all int.MaxValue.
                if (value >= minValue) continue;
                minItem = item;
                minValue = value;
            }

            return minItem;
        }
        
        public static T GetMinItem<T>(this IEnumerable<T> enumerable, System.Func<T, float> getValue)
        {
            T minItem = default;
            var minValue = float.MaxValue;
            foreach (var item in enumerable)
            {
                var value = getValue.Invoke(item);
                if (value >= minValue) continue;
                minItem = item;
                minValue = value;
            }

            return minItem;
        }
    }
}
