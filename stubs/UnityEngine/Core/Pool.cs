// Stand-in for the engine's UnityEngine.Pool (CollectionPool): cleared collections handed out and taken back.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public struct PooledObject<T> : IDisposable where T : class
    {
        private readonly T _value;
        private readonly Action<T> _release;

        internal PooledObject(T value, Action<T> release)
        {
            _value = value;
            _release = release;
        }

        public void Dispose() => _release?.Invoke(_value);
    }

    public static class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        private static readonly Stack<TCollection> _free = new Stack<TCollection>();

        public static TCollection Get() => _free.Count > 0 ? _free.Pop() : new TCollection();

        public static PooledObject<TCollection> Get(out TCollection value)
        {
            value = Get();
            return new PooledObject<TCollection>(value, Release);
        }

        public static void Release(TCollection toRelease)
        {
            toRelease.Clear();
            if (!_free.Contains(toRelease))
            {
                _free.Push(toRelease);
            }
        }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Declared so that the namespace exists; the game names it without calling any assertion.</summary>
    public static class Assert
    {
    }
}
