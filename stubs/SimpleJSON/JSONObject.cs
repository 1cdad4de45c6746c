// Stand-in for the SimpleJSON library: a JSON object, keys kept in the order they were first set.
using System;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
    public class JSONObject : JSONNode
    {
        private readonly OrderedDictionary<string, JSONNode> _items = new OrderedDictionary<string, JSONNode>();

        /// <summary>
        /// Setting null stores a JSON null; setting an existing key replaces its value in place.
        /// </summary>
        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                return _items.TryGetValue(key, out node) ? node : new JSONLazy(this, key);
            }
            set { _items[key] = OrNull(value); }
        }

        public override int Count => _items.Count;

        public override IEnumerable<JSONNode> Children => _items.Values;

        public override bool HasKey(string key)
        {
            return _items.ContainsKey(key);
        }

        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            var first = true;
            foreach (var item in _items)
            {
                if (!first)
                {
                    sb.Append(',');
                }

                first = false;
                JSONString.WriteQuoted(sb, item.Key);
                sb.Append(':');
                item.Value.Write(sb);
            }

            sb.Append('}');
        }
    }
}
