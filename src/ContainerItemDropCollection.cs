/*
 * Groups item drop entries first by container id and then by a second key passed as propertyName.
 * Each entry is a (number, item id) pair parsed from a space-separated string. Add builds both
 * dictionary levels on demand and appends to the inner list. GetDrop and GetDropBiomes read the
 * entries back. ContainerIds lists every container id passed to Add with a non-empty value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class ContainerItemDropCollection
    {
        private Dictionary<string, Dictionary<string, List<Tuple<float, string>>>> _values = new Dictionary<string, Dictionary<string, List<Tuple<float, string>>>>();

        public IEnumerable<string> ContainerIds
        {
            get { return _values.Keys; }
        }

        /// <summary>
        /// Expects containerId to have been added already, because the inner lookup runs directly
        /// on the outer result. Returns null when that container has no list under biomeId.
        /// </summary>
        public List<Tuple<float, string>> GetDrop(string containerId, string biomeId)
        {
            _values.TryGetValue(containerId, out var dropByBiome);
            dropByBiome.TryGetValue(biomeId, out var drop);

            return drop;
        }

        /// <summary>
        /// Expects containerId to have been added already, because Keys is read directly from the
        /// lookup result.
        /// </summary>
        public IEnumerable<string> GetDropBiomes(string containerId)
        {
            _values.TryGetValue(containerId, out var dropByBiome);
            return dropByBiome.Keys;
        }

        public void Add(string containerId, string propertyName, string value)
        {
            // Null or empty values return before any dictionary entry is created.
            if (String.IsNullOrEmpty(value)) return;

            if (!_values.TryGetValue(containerId, out var dropByBiome))
            {
                dropByBiome = new Dictionary<string, List<Tuple<float, string>>>();
                _values.Add(containerId, dropByBiome);
            }

            if (!dropByBiome.TryGetValue(propertyName, out var drop))
            {
                drop = new List<Tuple<float, string>>();
                dropByBiome.Add(propertyName, drop);
            }

            // например Drop_PastaPack 2
            string[] prms = value.Split(' ');
            // The container and key entries already exist at this point, so a malformed value
            // leaves an empty list behind. Tokens after the second are ignored.
            if (prms.Length < 2)
            {
                Debug.LogError($"Failed to parse container {containerId} station {propertyName} item drop: {value}");
                return;
            }

            // The tuple is (second token parsed as an int and stored as float, first token), so
            // "Drop_PastaPack 2" becomes (2, "Drop_PastaPack").
            drop.Add(new Tuple<float, string>(ParseHelper.ParseInt(prms[1]), prms[0]));
        }
    }
}
