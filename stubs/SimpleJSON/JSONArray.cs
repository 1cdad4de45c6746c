// Stand-in for the SimpleJSON library: a JSON array.
using System;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> _items = new List<JSONNode>();

        /// <summary>
        /// An index past the end reads as a missing node; setting it appends.
        /// </summary>
        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < _items.Count ? _items[index] : new JSONLazy(this, null); }
            set
            {
                if (index >= 0 && index < _items.Count)
                {
                    _items[index] = OrNull(value);
                }
                else
                {
                    Add(value);
                }
            }
        }

        public override int Count => _items.Count;

        public override bool IsArray => true;

        public override IEnumerable<JSONNode> Children => _items;

        public override void Add(JSONNode item)
        {
            _items.Add(OrNull(item));
        }

        /// <summary>
        /// Array items come with an empty key.
        /// </summary>
        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            foreach (var item in _items)
            {
                yield return new KeyValuePair<string, JSONNode>(string.Empty, item);
            }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < _items.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }

                _items[i].Write(sb);
            }

            sb.Append(']');
        }
    }
}
