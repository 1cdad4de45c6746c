/*
 * Interns strings as sequential integer ids starting at 0. Register returns the existing id for a
 * string it has seen before, and Get maps an id back or yields "[Unknown:id]" for an id never
 * issued.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class StringTable
    {
        private int _counter = 0;

        public int Register(string value)
        {
            // A null value makes the dictionary lookup throw.
            if (_stringToId.TryGetValue(value, out int existing))
                return existing;

            int id = _counter++;
            _stringToId[value] = id;
            _idToString[id] = value;
            return id;
        }

        public string Get(int id)
        {
            return _idToString.TryGetValue(id, out string val) ? val : $"[Unknown:{id}]";
        }

        public int Count => _idToString.Count;

        private Dictionary<int, string> _idToString = new();
        private Dictionary<string, int> _stringToId = new();
    }
}
