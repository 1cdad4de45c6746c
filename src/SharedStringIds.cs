using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public static class SharedStringIds
    {
        /// <summary>
        /// Process-wide pool; ids stay valid for the lifetime of the app domain because entries are
        /// never removed.
        /// </summary>
        private static BlobStringPool _pool = new();
        
        public static BlobStringPool Pool => _pool;
        
        // adds str to the dictionary and returns an id by which it can be returned
        public static int Register(string id) => _pool.Register(id).Id;
        // gets a str from memory (use id only to save memory)
        public static string Get(int id) => _pool.Get(new BlobStringRef(id));
    }
    
    /// <summary>
    /// Only an index into a BlobStringPool; the same id means different strings in different pools.
    /// </summary>
    public readonly struct BlobStringRef
    {
        public readonly int Id;

        public BlobStringRef(int id)
        {
            Id = id;
        }

        public bool IsValid => Id >= 0; // id of -1 or smaller means it's not assigned
        
        public static readonly BlobStringRef Invalid = new(-1);
    }
    
    public class BlobStringPool
    {
        private readonly Dictionary<string, int> _stringToId = new();
        private readonly List<string> _idToString = new();

        /// <summary>
        /// Ids are dense and assigned in order of first registration: the first string gets 0, the
        /// next new one gets 1, and re-registering returns the old id.
        /// </summary>
        public BlobStringRef Register(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                Debug.LogWarning("[BlobStringPool] Tried to register null/empty str.");
                return BlobStringRef.Invalid; // str database don't use `null`, instead `.Inv`
            }
            else if (_stringToId.TryGetValue(value, out int existingId))
            {
                return new BlobStringRef(existingId); // if exists already - return it
            }
            
            int newId = _idToString.Count;
            _idToString.Add(value);
            _stringToId[value] = newId; // otherwise assign a new id, save it in _idToString and index in stringToId
            return new BlobStringRef(newId);
        }

        /// <summary>
        /// Out-of-range ids return the fallback rather than throwing, including ids from another
        /// pool that happen to be too large.
        /// </summary>
        public string Get(BlobStringRef blob, string fallback = "[Invalid]")
        {
            if (blob.Id < 0 || blob.Id >= _idToString.Count)
            {
                return fallback; // if id is cooked or we overreach the limit, return fallback
            }
            
            return _idToString[blob.Id]; // otherwise return a str for this id
        }
    }
}
