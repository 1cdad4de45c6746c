/*
 * Keeps a two-way map between unique elements and long ids handed out from an ever-increasing
 * counter, so an id that has been removed is never handed out again. Two dictionaries stay in
 * step: Add and both Remove overloads update both maps, and each lookup uses whichever map is
 * keyed by its argument.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Карта id → T, в которой id добавленных элементов не используются повторно
    /// </summary>
    public class IndexList<T> : IReadOnlyDictionary<long, T>
    {
        private Dictionary<long, T> _idToElements = new Dictionary<long, T>();
        private Dictionary<T, long> _elementsToId = new Dictionary<T, long>();

        private long _nextId;

        public T this[long key] => _idToElements[key];

        public IEnumerable<long> Keys => _idToElements.Keys;

        public IEnumerable<T> Values => _idToElements.Values;

        public int Count => _idToElements.Count;

        public long Add(T element)
        {
            // Element uniqueness follows T's Equals and GetHashCode.
            if (_elementsToId.ContainsKey(element))
            {
                throw new ArgumentException($"Index list already contains element {element}");
            }

            // Ids start at 0 and grow by one per Add, and removals leave gaps. For example, adding
            // a and b, removing id 0 and then adding c leaves ids 1 and 2.
            var id = _nextId;

            _idToElements[id] = element;
            _elementsToId[element] = id;

            _nextId++;
            return id;
        }

        public void Remove(long id)
        {
            // An unknown id makes the dictionary indexer throw KeyNotFoundException before
            // anything is removed.
            var element = _idToElements[id];
            _idToElements.Remove(id);
            _elementsToId.Remove(element);
        }

        public void Remove(T element)
        {
            var id = _elementsToId[element];
            _idToElements.Remove(id);
            _elementsToId.Remove(element);
        }

        public bool ContainsKey(long key)
        {
            return _idToElements.ContainsKey(key);
        }

        public bool ContainsElement(T element)
        {
            return _elementsToId.ContainsKey(element);
        }

        public IEnumerator<KeyValuePair<long, T>> GetEnumerator()
        {
            return _idToElements.GetEnumerator();
        }

        public bool TryGetValue(long key, out T value)
        {
            return _idToElements.TryGetValue(key, out value);
        }

        public bool TryGetId(T element, out long id)
        {
            return _elementsToId.TryGetValue(element, out id);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
