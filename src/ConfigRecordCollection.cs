/*
 * Stores records of type T under string ids. A duplicate id is logged as an error and the first
 * value is kept. Removing an absent id does nothing. A missing id on lookup returns default, and
 * is logged only if the caller asks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public class ConfigRecordCollection<T>
    {
        public IEnumerable<string> Ids => _records.Keys;
        public IEnumerable<T> Records => _records.Values;
        /// <summary>
        /// Throws on an empty collection, and Dictionary does not guarantee which key enumerates
        /// first.
        /// </summary>
        public string FirstId => _records.Keys.First();
        public int Count => _records.Count;


        protected readonly Dictionary<string, T> _records = new ();

        public virtual void AddRecord(string id, T value)
        {
            if (!_records.TryAdd(id, value))
            {
                Debug.LogError($"Failed add record '{id.ToLog()}' to collection of type {GetType()}.");
            }
        }

        public virtual void RemoveRecord(string id)
        {
            _records.Remove(id);
        }

        /// <summary>
        /// ignoreLog defaults to true, so misses are silent unless false is passed; a miss returns
        /// null for reference-type T.
        /// </summary>
        public T GetRecord(string id, bool ignoreLog = true)
        {
            if (_records.TryGetValue(id, out var record))
            {
                return record;
            }

            if (!ignoreLog)
            {
                Debug.LogError($"Cannot get record in {GetType()} collection: id '{id.ToLog()}' is invalid or missing.");
            }

            return default;
        }
    }
}
