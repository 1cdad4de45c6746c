using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Items with weights for a weighted random pick; an item's chance is its weight over the sum.
    /// Items of weight zero or less are never picked.
    /// </summary>
    public class WeightedList<T>
    {
        private readonly List<(T Item, float Weight)> _items = new List<(T, float)>();
        private float _totalWeight;

        public int Count => _items.Count;

        public void Add(T item, float weight)
        {
            _items.Add((item, weight));
            if (weight > 0f)
            {
                _totalWeight += weight;
            }
        }

        public void Clear()
        {
            _items.Clear();
            _totalWeight = 0f;
        }

        /// <summary>
        /// False, with the default value, when nothing has a positive weight.
        /// </summary>
        public bool TryRandomize(out T result)
        {
            result = default;
            if (_totalWeight <= 0f)
            {
                return false;
            }

            var roll = UnityEngine.Random.Range(0f, _totalWeight);
            foreach (var (item, weight) in _items)
            {
                if (weight <= 0f)
                {
                    continue;
                }

                result = item;
                roll -= weight;
                if (roll < 0f)
                {
                    break;
                }
            }

            return true;
        }
    }
}
