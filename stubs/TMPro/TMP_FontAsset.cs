// Stands in for TextMesh Pro's TMP_FontAsset: a font that says which characters it holds (all of them unless its character set names some).
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        [SerializeField] private string _characters = string.Empty;
        private CharacterTable _table;

        public CharacterTable characterLookupTable => _table ??= new CharacterTable(_characters);

        public sealed class CharacterTable
        {
            private readonly HashSet<uint> _codes = new HashSet<uint>();

            internal CharacterTable(string characters)
            {
                foreach (char c in characters ?? string.Empty)
                {
                    _codes.Add(c);
                }
            }

            public bool ContainsKey(uint unicode)
            {
                return _codes.Count == 0 || _codes.Contains(unicode);
            }
        }
    }
}
