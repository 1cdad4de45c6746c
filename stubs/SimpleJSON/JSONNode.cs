// Stand-in for the SimpleJSON library: the base node of the JSON tree that saves, mods, presets and settings read and write.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// Reading a key or index that a node does not hold gives a stand-in node that equals null;
    /// writing into it (an indexer, Add or AsArray) puts a real node in its place in the parent.
    /// </summary>
    public abstract partial class JSONNode : IEnumerable<KeyValuePair<string, JSONNode>>
    {
        public virtual JSONNode this[string key]
        {
            get { return new JSONLazy(this, key); }
            set { }
        }

        public virtual JSONNode this[int index]
        {
            get { return new JSONLazy(this, null); }
            set { }
        }

        /// <summary>
        /// The text of a string, number or bool; empty for objects, arrays and null.
        /// </summary>
        public virtual string Value => string.Empty;

        public virtual int Count => 0;

        public virtual bool IsArray => false;

        public virtual IEnumerable<JSONNode> Children
        {
            get { yield break; }
        }

        public virtual JSONArray AsArray => this as JSONArray;

        public int AsInt
        {
            get
            {
                double number;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (int)number : 0;
            }
        }

        public bool AsBool
        {
            get
            {
                bool result;
                return bool.TryParse(Value, out result) && result;
            }
        }

        public virtual bool HasKey(string key)
        {
            return false;
        }

        public virtual void Add(JSONNode item)
        {
        }

        public virtual IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Compact JSON text that JSON.Parse reads back to the same tree.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal abstract void Write(StringBuilder sb);

        internal static JSONNode OrNull(JSONNode node)
        {
            return node is null || node is JSONLazy ? new JSONNull() : node;
        }

        public static implicit operator JSONNode(string value)
        {
            return value == null ? new JSONNull() : new JSONString(value);
        }

        public static implicit operator JSONNode(int value)
        {
            return new JSONNumber(value.ToString(CultureInfo.InvariantCulture));
        }

        public static implicit operator JSONNode(long value)
        {
            return new JSONNumber(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// NaN and the infinities have no JSON number form, so they are kept as strings.
        /// </summary>
        public static implicit operator JSONNode(float value)
        {
            var text = value.ToString("R", CultureInfo.InvariantCulture);
            return float.IsFinite(value) ? new JSONNumber(text) : new JSONString(text);
        }

        public static implicit operator JSONNode(double value)
        {
            var text = value.ToString("R", CultureInfo.InvariantCulture);
            return double.IsFinite(value) ? new JSONNumber(text) : new JSONString(text);
        }

        public static implicit operator JSONNode(bool value)
        {
            return new JSONBool(value);
        }

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }

        /// <summary>
        /// A missing node and a JSON null both equal null; other nodes are equal only to themselves.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            return ReferenceEquals(a, b) || (IsNothing(a) && IsNothing(b));
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static bool IsNothing(object value)
        {
            return value is null || value is JSONLazy || value is JSONNull;
        }
    }

    /// <summary>
    /// What a missing key or index reads as. It attaches an object or array to its parent, under
    /// its key (or at the end of an array), once something is written into it.
    /// </summary>
    internal sealed class JSONLazy : JSONNode
    {
        private readonly JSONNode _parent;
        private readonly string _key;
        private JSONNode _made;

        public JSONLazy(JSONNode parent, string key)
        {
            _parent = parent;
            _key = key;
        }

        public override JSONNode this[string key]
        {
            get { return new JSONLazy(this, key); }
            set { MakeObject()[key] = value; }
        }

        public override JSONNode this[int index]
        {
            get { return new JSONLazy(this, null); }
            set { MakeArray().Add(value); }
        }

        public override JSONArray AsArray => MakeArray();

        public override void Add(JSONNode item)
        {
            MakeArray().Add(item);
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("null");
        }

        private JSONArray MakeArray()
        {
            if (!(_made is JSONArray array))
            {
                array = new JSONArray();
                Attach(array);
            }

            return array;
        }

        private JSONObject MakeObject()
        {
            if (!(_made is JSONObject obj))
            {
                obj = new JSONObject();
                Attach(obj);
            }

            return obj;
        }

        private void Attach(JSONNode node)
        {
            _made = node;
            if (_key == null)
            {
                _parent.Add(node);
            }
            else
            {
                _parent[_key] = node;
            }
        }
    }
}
