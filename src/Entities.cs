/*
 * Hands out integer entity ids, reusing freed ones first, and stores components per type in
 * CompChunk instances keyed by the component's Type. A per-entity component count drives lifetime:
 * when Remove<T> takes away an entity's last component, the entity is scheduled for destruction.
 * FlushDestroyed then strips any remaining components and puts the id back in the free queue. A
 * scheduled entity leaves the alive set at once but keeps its components until the flush, so a
 * query can still reach it through IncludeDead. Filter hands out pooled FilterQuery objects bound
 * to this store.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    [RegisterInState]
    public class Entities
    {
        /// <summary>
        /// Uses the same -1 value that CompChunk writes into unused slots.
        /// </summary>
        public const int INVALID_ID = -1;
        private readonly Dictionary<Type, ICompChunk> _comps = new();
        private readonly Queue<int> _free = new();
        private readonly HashSet<int> _alive = new();
        private readonly Dictionary<int, int> _componentCount = new();
        private readonly Queue<int> _toDestroy = new();
        private int _idCounter = 0;

        public int CreateEntity()
        {
            // Recycled ids come back in the order they were freed; when none are free, the counter
            // issues 0, 1, 2 and so on.
            int id = _free.Count > 0 ? _free.Dequeue() : _idCounter++;
            _alive.Add(id);
            return id;
        }

        public void DestroyNow(int entity)
        {
            // An id that is already in the free queue was destroyed before, so returning here
            // keeps the same id from being queued for reuse twice.
            if (_free.Contains(entity))
                return;

            RemoveAll(entity);
            _alive.Remove(entity);
            _free.Enqueue(entity);
        }

        public bool IsAlive(int entity)
        {
            return _alive.Contains(entity);
        }

        public void Add<T>(int entity, T comp) where T : unmanaged
        {
            var type = typeof(T);

            if (!_comps.TryGetValue(type, out var chunk))
            {
                chunk = new CompChunk<T>();
                _comps.Add(type, chunk);
            }

            var typed = (CompChunk<T>)chunk;
            // A duplicate throws rather than overwriting, which keeps the per-entity count equal
            // to the number of chunks holding the entity.
            if (typed.Has(entity))
                throw new Exception($"Component of type {type} already exists for entity {entity}");

            typed.Add(entity, comp);
            // GetValueOrDefault treats an entity without an entry as 0, so its first component
            // sets the count to 1.
            _componentCount[entity] = _componentCount.GetValueOrDefault(entity) + 1;
        }


        public void Remove<T>(int entity) where T : unmanaged
        {
            if (!_comps.TryGetValue(typeof(T), out var chunk))
                return;

            if (chunk.Has(entity))
            {
                chunk.Remove(entity);

                // Example: an entity with two components drops to 1 after the first Remove; the
                // second Remove drops it to 0, deletes the entry and schedules destruction.
                _componentCount[entity]--;
                if (_componentCount[entity] <= 0)
                {
                    _componentCount.Remove(entity);
                    ScheduleDestroy(entity);
                }
            }
        }

        /// <summary>
        /// Visits every chunk because the entity's component types are not tracked;
        /// CompChunk.Remove returns early for entities it does not hold.
        /// </summary>
        private void RemoveAll(int entity)
        {
            foreach (var chunk in _comps.Values)
                chunk.Remove(entity);

            _componentCount.Remove(entity);
        }

        /// <summary>
        /// Throws when no chunk exists for T. When the chunk exists but lacks the entity, the
        /// chunk's dictionary lookup throws instead.
        /// </summary>
        public ref T GetRef<T>(int entity) where T : unmanaged
        {
            var type = typeof(T);

            if (!_comps.TryGetValue(type, out var chunk))
                throw new Exception($"No component of type {type} for entity {entity}");

            var typed = (CompChunk<T>)chunk;
            return ref typed.GetRef(entity);
        }

        public bool TryGet<T>(int entity, out T comp) where T : unmanaged
        {
            if (_comps.TryGetValue(typeof(T), out var chunk))
            {
                var typed = (CompChunk<T>)chunk;
                return typed.TryGet(entity, out comp);
            }

            comp = default;
            return false;
        }

        public bool Has<T>(int entity) where T : unmanaged
        {
            return _comps.TryGetValue(typeof(T), out var chunk) && ((CompChunk<T>)chunk).Has(entity);
        }

        /// <summary>
        /// This non-generic form works through ICompChunk, which lets FilterPredicate test the Type
        /// values a query collected.
        /// </summary>
        public bool Has(int entity, Type type)
        {
            return _comps.TryGetValue(type, out var chunk) && chunk.Has(entity);
        }

        public bool TryGetChunk<T>(out CompChunk<T> chunk) where T : unmanaged
        {
            if (_comps.TryGetValue(typeof(T), out var raw) && raw is CompChunk<T> typed)
            {
                chunk = typed;
                return true;
            }

            chunk = null;
            return false;
        }

        public void ScheduleDestroy(int entity)
        {
            // Only alive entities are queued, so scheduling twice, or scheduling an id that is
            // already destroyed, does nothing.
            if (_alive.Remove(entity))
            {
                _toDestroy.Enqueue(entity);
            }
        }

        /// <summary>
        /// Actual destruction happens here, not when an entity is scheduled; each dequeued id goes
        /// through DestroyNow.
        /// </summary>
        public void FlushDestroyed()
        {
            while (_toDestroy.Count > 0)
            {
                int entity = _toDestroy.Dequeue();
                DestroyNow(entity);
            }
        }

        public FilterQuery Filter() => FilterQueryPool.Get(this);

        public void Release()
        {
            // The alive set is copied first because ScheduleDestroy removes entries from it, and
            // changing a HashSet while enumerating it throws.
            var aliveEntitiesCopy = CollectionPool<List<int>, int>.Get();
            aliveEntitiesCopy.AddRange(_alive);

            foreach (int entity in aliveEntitiesCopy)
            {
                ScheduleDestroy(entity);
            }
            FlushDestroyed();

            aliveEntitiesCopy.Clear();
            CollectionPool<List<int>, int>.Release(aliveEntitiesCopy);
        }

        public void LogEntityComponents(int entity)
        {
            Debug.Log($"[Entities] Components on entity {entity}:");
            foreach (var kvp in _comps)
            {
                var type = kvp.Key;
                if (kvp.Value.Has(entity))
                {
                    Debug.Log($" - {type.Name}");
                }
            }
            // The count entry is missing both for an entity that never had components and for one
            // whose last component was removed through Remove<T>.
            if (!_componentCount.ContainsKey(entity))
            {
                Debug.Log($"[Entities] - No components (or already scheduled for destroy??)");
            }
        }

        public void LogCreateEntityStackTrace(int entity)
        {
            var st = new System.Diagnostics.StackTrace();
            
            // Frame 0 is this method itself, so frame 1 is the method that called it.
            var caller = st.GetFrame(1)?.GetMethod();
            string checkName = caller != null ? caller.DeclaringType?.Name + "." + caller.Name : "Unknown";
            
            Debug.Log($"[Entities] Components on entity {entity} (called from: {checkName}):");
        }
    }
}
