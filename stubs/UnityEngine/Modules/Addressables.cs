// Stand-in for the engine's addressable assets: nothing here loads through them, so handles only carry an asset set elsewhere.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>A handle to a loaded asset; the default handle holds none and is not valid.</summary>
    public struct AsyncOperationHandle
    {
        internal object _asset;

        public bool IsValid() => _asset != null;

        public override string ToString() => _asset == null ? "(invalid handle)" : _asset.ToString();
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
                throw new InvalidOperationException("Attempting to release an invalid handle");
        }
    }
}
