// Stand-in for the engine's Unity.Collections: NativeArray as a typed view over bytes held elsewhere.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    /// <summary>Reads and writes go straight to the bytes it views (a texture's pixels).</summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private readonly byte[] _bytes;

        internal NativeArray(byte[] bytes)
        {
            _bytes = bytes;
        }

        public int Length => _bytes == null ? 0 : MemoryMarshal.Cast<byte, T>(new Span<byte>(_bytes)).Length;

        public T this[int index]
        {
            get => MemoryMarshal.Cast<byte, T>(new Span<byte>(_bytes))[index];
            set => MemoryMarshal.Cast<byte, T>(new Span<byte>(_bytes))[index] = value;
        }

        public void Dispose()
        {
        }
    }
}
