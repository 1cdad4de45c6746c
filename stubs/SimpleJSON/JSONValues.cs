// Stand-in for the SimpleJSON library: the string, number, bool and null leaves of the JSON tree.
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public class JSONString : JSONNode
    {
        private readonly string _value;

        public JSONString(string value)
        {
            _value = value ?? string.Empty;
        }

        public override string Value => _value;

        internal override void Write(StringBuilder sb)
        {
            WriteQuoted(sb, _value);
        }

        /// <summary>
        /// Control characters and surrogates are written as \u escapes, so the text stays exact
        /// through any file encoding.
        /// </summary>
        internal static void WriteQuoted(StringBuilder sb, string text)
        {
            sb.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    default:
                        if (c < ' ' || char.IsSurrogate(c))
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(c);
                        }

                        break;
                }
            }

            sb.Append('"');
        }
    }

    /// <summary>
    /// Keeps the number's text as read or written, so it comes back digit for digit.
    /// </summary>
    public class JSONNumber : JSONNode
    {
        private readonly string _text;

        internal JSONNumber(string text)
        {
            _text = text;
        }

        public override string Value => _text;

        internal override void Write(StringBuilder sb)
        {
            sb.Append(_text);
        }
    }

    public class JSONBool : JSONNode
    {
        private readonly bool _value;

        internal JSONBool(bool value)
        {
            _value = value;
        }

        public override string Value => _value ? "true" : "false";

        internal override void Write(StringBuilder sb)
        {
            sb.Append(Value);
        }
    }

    /// <summary>
    /// A JSON null: it equals null and converts to a null string.
    /// </summary>
    public class JSONNull : JSONNode
    {
        internal override void Write(StringBuilder sb)
        {
            sb.Append("null");
        }
    }
}
