using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Fills the properties of one existing object from a vertical table: each data line is
    /// "PropertyName<tab>value". The header row is skipped. See TableParser.cs for the format.
    /// </summary>
    public class VertTableParser<T> : IConfigParser where T : new()
    {
        private readonly T _target;
        private readonly string _tableKey;

        public VertTableParser(T target, string tableKey)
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
        }

        public void ParseLine(string[] parsed, string currentHeader, IDescriptorsCollection descriptorsCollection)
        {
            var property = TableParser<T>.FindProperty(parsed[0]);
            if (property == null)
            {
                Debug.LogError($"Failed parse table {currentHeader}: {typeof(T)} has no property '{parsed[0]}'.");
                return;
            }

            TableParser<T>.SetValue(_target, property, parsed.Length > 1 ? parsed[1] : string.Empty);
        }
    }
}
