// Stand-in for the SimpleJSON library: the engine Color in the JSON tree, written as {"r":…,"g":…,"b":…,"a":…}.
using System;
using System.Globalization;
using UnityEngine;

namespace SimpleJSON
{
    public abstract partial class JSONNode
    {
        public static implicit operator JSONNode(Color value)
        {
            var node = new JSONObject();
            node["r"] = value.r;
            node["g"] = value.g;
            node["b"] = value.b;
            node["a"] = value.a;
            return node;
        }

        /// <summary>
        /// A missing channel reads as 0, a missing alpha as 1.
        /// </summary>
        public Color ReadColor()
        {
            return new Color(ReadChannel("r", 0f), ReadChannel("g", 0f), ReadChannel("b", 0f), ReadChannel("a", 1f));
        }

        private float ReadChannel(string key, float missing)
        {
            float value;
            return float.TryParse(this[key].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : missing;
        }
    }
}
