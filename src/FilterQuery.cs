/*
 * Builds component queries over Entities. A pooled FilterQuery collects With and Without types,
 * then ForEach<T> walks every slot of T's chunk and passes each matching entity's component to the
 * action by reference. FilterQueryPool.Get resets a query and marks it in use, and ForEach returns
 * it to the pool in a finally block; after that, any further builder or ForEach call on it throws
 * until it is handed out again. FilterPredicate is a stack-only ref struct over spans of the
 * query's scratch arrays, so it cannot outlive the ForEach call that builds it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    internal static class FilterQueryPool
    {
        /// <summary>
        /// A single static pool is shared by every Entities instance, which is why Get rebinds each
        /// query to the requesting store.
        /// </summary>
        private static readonly Stack<FilterQuery> _pool = new();
        
        public static FilterQuery Get(Entities entities)
        {
            // A popped query may have last served a different Entities, so Reset rebinds it and
            // clears its old filters before use.
            var query = _pool.Count > 0 ? _pool.Pop() : new FilterQuery(entities);
            query.Reset(entities);
            query.MarkInUse();
            return query;
        }

        public static void Return(FilterQuery query)
        {
            // Pushes without checking; FilterQuery.Return's in-use flag keeps a query from being
            // pushed more than once per Get.
            _pool.Push(query);
        }
    }

    public readonly ref struct FilterPredicate
    {
        private readonly Entities _entities;
        private readonly ReadOnlySpan<Type> _with;
        private readonly ReadOnlySpan<Type> _without;
        private readonly bool _includeDead;

        public FilterPredicate(ReadOnlySpan<Type> with, ReadOnlySpan<Type> without, Entities entities, bool includeDead)
        {
            _entities = entities;
            _with = with;
            _without = without;
            _includeDead = includeDead;
        }

        /// <summary>
        /// True when the entity holds every With type and no Without type; an entity scheduled
        /// for destruction matches only when dead ones are included.
        /// </summary>
        public bool Matches(int entity)
        {
            // IsAlive is false as soon as an entity is scheduled for destruction, so by default
            // such entities are skipped even though they still hold components.
            if (!_includeDead && !_entities.IsAlive(entity))
                return false;

            foreach (var type in _with)
            {
                if (!_entities.Has(entity, type))
                    return false;
            }

            foreach (var type in _without)
            {
                if (_entities.Has(entity, type))
                    return false;
            }

            return true;
        }
    }
    
    public class FilterQuery
    {
        /// <summary>
        /// The caps keep both counts within the 8-element scratch arrays that ForEach copies types
        /// into.
        /// </summary>
        private const int MAX_WITH_TYPES = 8;
        private const int MAX_WITHOUT_TYPES = 8;

        /// <summary>
        /// Queries with up to 4 types of a kind use the 4-element scratch arrays, and those with 5
        /// to 8 use the 8-element ones.
        /// </summary>
        private readonly Type[] _tempWith4 = new Type[4];
        private readonly Type[] _tempWithout4 = new Type[4];

        private readonly Type[] _tempWith8 = new Type[8];
        private readonly Type[] _tempWithout8 = new Type[8];

        private Entities _entities;
        private Type[] _withBuffer;
        private Type[] _withoutBuffer;
        private int _withCount;
        private int _withoutCount;
        private bool _includeDead;
        private bool _inUse = false;

        public FilterQuery(Entities entities)
        {
            _entities = entities;
            // The buffers start at 2 and double on demand to 4 and then 8; the caps stop them from
            // growing further.
            _withBuffer = new Type[2];
            _withoutBuffer = new Type[2];
            _withCount = 0;
            _withoutCount = 0;
        }

        public FilterQuery With<T>() where T : unmanaged
        {
            CheckInUse();
            if (_withCount >= MAX_WITH_TYPES)
                throw new InvalidOperationException($"Exceeded max of {MAX_WITH_TYPES} With<T> filters.");
            
            // Example: a third With<T> call finds _withCount equal to a length of 2, so the buffer
            // doubles to 4 before the type is stored.
            if (_withCount == _withBuffer.Length)
                Array.Resize(ref _withBuffer, _withBuffer.Length << 1);

            _withBuffer[_withCount++] = typeof(T);
            return this;
        }

        public FilterQuery Without<T>() where T : unmanaged
        {
            CheckInUse();
            if (_withoutCount >= MAX_WITHOUT_TYPES)
                throw new InvalidOperationException($"Exceeded max of {MAX_WITHOUT_TYPES} Without<T> filters.");
            
            if (_withoutCount == _withoutBuffer.Length)
                Array.Resize(ref _withoutBuffer, _withoutBuffer.Length << 1);

            _withoutBuffer[_withoutCount++] = typeof(T);
            return this;
        }

        public FilterQuery IncludeDead()
        {
            CheckInUse();
            _includeDead = true;
            return this;
        }

        public void ForEach<T>(RefEntityAction<T> action) where T : unmanaged
        {
            CheckInUse();
            try
            {
                // When no chunk exists for T, no entity has T, so nothing is visited; the finally
                // block still returns the query.
                if (!_entities.TryGetChunk(out CompChunk<T> chunk))
                    return;

                Type refType = typeof(T);

                var temp1 = _withCount <= 4 ? _tempWith4 : _tempWith8;
                var temp2 = _withoutCount <= 4 ? _tempWithout4 : _tempWithout8;

                int count = 0;
                // T itself is dropped from the With list because every slot in T's chunk already
                // holds T. Example: With<A>().With<B>() followed by ForEach<A> checks only B.
                for (int i = 0; i < _withCount; i++)
                {
                    var t = _withBuffer[i];
                    if (t != refType)
                        temp1[count++] = t;
                }
                
                // Without types are copied unchanged, so Without<T> combined with ForEach<T>
                // matches nothing, because every visited entity has T.
                for (int i = 0; i < _withoutCount; i++)
                    temp2[i] = _withoutBuffer[i];

                var predicate = new FilterPredicate(
                    temp1.AsSpan(0, count),
                    temp2.AsSpan(0, _withoutCount),
                    _entities,
                    _includeDead);

                // Slots are visited in chunk order, which swap-removals reorder, so the visit
                // order is not creation order.
                for (int i = 0; i <= chunk.LastIndex; i++)
                {
                    int entity = chunk.GetEntityIdAt(i);
                    if (!predicate.Matches(entity))
                        continue;

                    // The ref points into the chunk's array, so writes the action makes through it
                    // change the stored component.
                    ref T comp = ref chunk.GetRefAt(i);
                    action(entity, ref comp);
                }
            }
            finally
            {
                Return();
            }
        }

        public void MarkInUse()
        {
            _inUse = true;
        }
        
        public void Reset(Entities entities)
        {
            _entities = entities;
            _withCount = 0;
            _withoutCount = 0;
            _includeDead = false;
        }

        /// <summary>
        /// A second call does nothing, so each Get leads to at most one push back into the pool. A
        /// query that never reaches ForEach returns to the pool only through an explicit call here.
        /// </summary>
        public void Return()
        {
            if (!_inUse)
                return;
            _inUse = false;
            FilterQueryPool.Return(this);
        }

        private void CheckInUse()
        {
            if (!_inUse)
                throw new InvalidOperationException("FilterQuery is not in use. Maybe you forgot to call .Return()?");
        }
    }
}
