using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Vertical table with one column per object: the header row's second and later cells are the
    /// keys of new T objects added to the target dictionary, and each data line
    /// "PropertyName<tab>value1<tab>value2..." sets that property on each of them in column order.
    /// </summary>
    public class MultiColVertTableParser<T> : IConfigParser where T : new()
    {
        private readonly Dictionary<string, T> _target;
        private readonly string _tableKey;
        private readonly List<T> _columns = new List<T>();

        public MultiColVertTableParser(Dictionary<string, T> target, string tableKey)
        {
            _target = target;
            _tableKey = tableKey;
        }

        public bool ValidTableKey(string tableKey)
        {
            return tableKey == _tableKey;
        }

        public void ParseHeaders(string[] headers)
        {
            _columns.Clear();
            for (var i = 1; i < headers.Length; i++)
            {
                var item = new T();
                _target[headers[i].Trim()] = item;
                _columns.Add(item);
            }
        }

        public void ParseLine(string[] parsed, string currentHeader, IDescriptorsCollection descriptorsCollection)
        {
            var property = TableParser<T>.FindProperty(parsed[0]);
            if (property == null)
            {
                Debug.LogError($"Failed parse table {currentHeader}: {typeof(T)} has no property '{parsed[0]}'.");
                return;
            }

            for (var i = 0; i < _columns.Count && i + 1 < parsed.Length; i++)
            {
                TableParser<T>.SetValue(_columns[i], property, parsed[i + 1]);
            }
        }
    }
}
