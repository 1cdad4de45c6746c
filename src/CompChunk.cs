/*
 * Stores one unmanaged component value per entity in a packed array that grows by 16 slots when
 * full. A parallel id list records which entity owns each slot, and a dictionary maps each entity
 * back to its slot. Removal moves the last slot into the hole, so slots 0 through LastIndex are
 * always occupied but their order is not stable. Callers can walk the slots by index using
 * LastIndex, GetEntityIdAt and GetRefAt.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    public class CompChunk<T> : ICompChunk where T : unmanaged
    {
        public CompChunk()
        {
            _chunk = new T[CHUNK_SIZE];
            _ids = new List<int>(CHUNK_SIZE);
            _entityToIndex = new Dictionary<int, int>();
            _lastUsedIndex = -1;

            // Every id slot is pre-filled with -1 so that GetEntityIdAt on an unused slot returns
            // -1 instead of going out of range.
            for (int i = 0; i < CHUNK_SIZE; i++)
                _ids.Add(-1);
        }

        public bool Has(int entity)
            => _entityToIndex.ContainsKey(entity);

        public int LastIndex => _lastUsedIndex;

        public int GetEntityIdAt(int index)
            => _ids[index];

        public void Add(int entity, T comp)
        {
            // Example: with slots 0 to 15 full, _lastUsedIndex is 15, so the array becomes 32
            // long, the old values are copied over, and the id list is padded with -1 up to 32
            // entries.
            if (_lastUsedIndex == _chunk.Length - 1)
            {
                T[] newChunk = new T[_chunk.Length + CHUNK_SIZE];
                Array.Copy(_chunk, newChunk, _chunk.Length);
                _chunk = newChunk;

                for (int i = _ids.Count; i < newChunk.Length; i++)
                    _ids.Add(-1);
            }

            _lastUsedIndex++;
            _chunk[_lastUsedIndex] = comp;
            _ids[_lastUsedIndex] = entity;
            // This map lets Has, TryGet, GetRef and Remove find the slot without scanning.
            _entityToIndex[entity] = _lastUsedIndex;
        }

        public bool TryGet(int entity, out T comp)
        {
            if (!_entityToIndex.TryGetValue(entity, out int index))
            {
                comp = default;
                return false;
            }

            comp = _chunk[index];
            return true;
        }

        public void Remove(int entity)
        {
            if (!_entityToIndex.TryGetValue(entity, out int index))
                return;

            int lastIndex = _lastUsedIndex;
            int lastEntity = _ids[lastIndex];

            // Example: removing the entity in slot 1 while LastIndex is 4 copies slot 4's value
            // and id into slot 1 and repoints that entity's map entry to 1.
            if (index != lastIndex)
            {
                _chunk[index] = _chunk[lastIndex];
                _ids[index] = lastEntity;
                _entityToIndex[lastEntity] = index;
            }

            _ids[lastIndex] = -1;
            _entityToIndex.Remove(entity);
            _lastUsedIndex--;
        }
        
        /// <summary>
        /// An absent entity makes the dictionary indexer throw. The returned ref points into the
        /// current array, so a later Add that grows the array, or a Remove that moves slots, leaves
        /// it pointing at the wrong data.
        /// </summary>
        public ref T GetRef(int entity)
        {
            return ref _chunk[_entityToIndex[entity]];
        }
        
        public ref T GetRefAt(int index) => ref _chunk[index];
        private const int CHUNK_SIZE = 16;
        private T[] _chunk;
        private List<int> _ids;
        private Dictionary<int, int> _entityToIndex;
        private int _lastUsedIndex;
    }
}
