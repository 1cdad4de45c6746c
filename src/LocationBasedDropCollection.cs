/*
 * Groups records into lists keyed by a location id, which is the header string with the configured
 * prefix removed. Ids lists every key seen so far, and Get returns null for an unknown location.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    public class LocationBasedDropCollection<T> where T : class
    {
        public IEnumerable<string> Ids => _recordsByLocations.Keys;
        private readonly Dictionary<string, List<T>> _recordsByLocations = new Dictionary<string, List<T>>();
        private readonly string _headerPrefix;

        public LocationBasedDropCollection(string headerPrefix)
        {
            _headerPrefix = headerPrefix;
        }

        public List<T> Get(string locationId)
        {
            if (!_recordsByLocations.TryGetValue(locationId, out List<T> list))
            {
                return null;
            }

            return list;
        }

        public void AddRecord(string header, T record)
        {
            // Replace removes every occurrence of the prefix, not only a leading one; for example,
            // prefix "drop_" and header "drop_cave" give the key "cave".
            string id = header.Replace(_headerPrefix, string.Empty);

            if (_recordsByLocations.ContainsKey(id))
            {
                _recordsByLocations[id].Add(record);
            }
            else
            {
                _recordsByLocations[id] = new List<T> { record };
            }
        }
    }
}
