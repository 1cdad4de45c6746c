// Stand-in for the SimpleJSON library: JSON.Parse, the reader of JSON text into a tree of nodes.
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>
        /// Reads one JSON value and throws FormatException on text that is not JSON.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            return new JSONReader(text).ReadDocument();
        }
    }

    internal sealed class JSONReader
    {
        private readonly string _text;
        private int _pos;

        public JSONReader(string text)
        {
            _text = text ?? string.Empty;
        }

        public JSONNode ReadDocument()
        {
            var node = ReadValue();
            SkipWhitespace();
            if (_pos < _text.Length)
            {
                throw Error("text after the value");
            }

            return node;
        }

        private JSONNode ReadValue()
        {
            SkipWhitespace();
            switch (Peek())
            {
                case '{':
                    return ReadObject();
                case '[':
                    return ReadArray();
                case '"':
                    return new JSONString(ReadString());
                case 't':
                    ReadWord("true");
                    return new JSONBool(true);
                case 'f':
                    ReadWord("false");
                    return new JSONBool(false);
                case 'n':
                    ReadWord("null");
                    return new JSONNull();
                default:
                    // Anything else is read as a number, so an unquoted word other than true,
                    // false or null throws here, whereas SimpleJSON keeps such a word as a string.
                    return ReadNumber();
            }
        }

        private JSONObject ReadObject()
        {
            var obj = new JSONObject();
            _pos++;
            SkipWhitespace();
            if (Peek() == '}')
            {
                _pos++;
                return obj;
            }

            while (true)
            {
                SkipWhitespace();
                if (Peek() != '"')
                {
                    throw Error("a key expected");
                }

                var key = ReadString();
                SkipWhitespace();
                if (Next() != ':')
                {
                    throw Error("':' expected");
                }

                obj[key] = ReadValue();
                SkipWhitespace();
                var c = Next();
                if (c == '}')
                {
                    return obj;
                }

                if (c != ',')
                {
                    throw Error("',' or '}' expected");
                }
            }
        }

        private JSONArray ReadArray()
        {
            var array = new JSONArray();
            _pos++;
            SkipWhitespace();
            if (Peek() == ']')
            {
                _pos++;
                return array;
            }

            while (true)
            {
                array.Add(ReadValue());
                SkipWhitespace();
                var c = Next();
                if (c == ']')
                {
                    return array;
                }

                if (c != ',')
                {
                    throw Error("',' or ']' expected");
                }
            }
        }

        private string ReadString()
        {
            var sb = new StringBuilder();
            _pos++;
            while (true)
            {
                var c = Next();
                if (c == '"')
                {
                    return sb.ToString();
                }

                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }

                c = Next();
                switch (c)
                {
                    case '"':
                    case '\\':
                    case '/':
                        sb.Append(c);
                        break;
                    case 'b':
                        sb.Append('\b');
                        break;
                    case 'f':
                        sb.Append('\f');
                        break;
                    case 'n':
                        sb.Append('\n');
                        break;
                    case 'r':
                        sb.Append('\r');
                        break;
                    case 't':
                        sb.Append('\t');
                        break;
                    case 'u':
                        int code;
                        if (_pos + 4 > _text.Length || !int.TryParse(_text.AsSpan(_pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                        {
                            throw Error("bad \\u escape");
                        }

                        sb.Append((char)code);
                        _pos += 4;
                        break;
                    default:
                        throw Error("bad escape");
                }
            }
        }

        /// <summary>
        /// -?digits[.digits][(e|E)[+|-]digits]; the text is kept as it stands.
        /// </summary>
        private JSONNumber ReadNumber()
        {
            var start = _pos;
            if (Peek() == '-')
            {
                _pos++;
            }

            ReadDigits();
            if (Peek() == '.')
            {
                _pos++;
                ReadDigits();
            }

            if (Peek() == 'e' || Peek() == 'E')
            {
                _pos++;
                if (Peek() == '+' || Peek() == '-')
                {
                    _pos++;
                }

                ReadDigits();
            }

            return new JSONNumber(_text.Substring(start, _pos - start));
        }

        private void ReadDigits()
        {
            var start = _pos;
            while (Peek() >= '0' && Peek() <= '9')
            {
                _pos++;
            }

            if (_pos == start)
            {
                throw Error("a value expected");
            }
        }

        private void ReadWord(string word)
        {
            if (string.CompareOrdinal(_text, _pos, word, 0, word.Length) != 0)
            {
                throw Error("a value expected");
            }

            _pos += word.Length;
        }

        private void SkipWhitespace()
        {
            while (_pos < _text.Length && (_text[_pos] == ' ' || _text[_pos] == '\t' || _text[_pos] == '\n' || _text[_pos] == '\r'))
            {
                _pos++;
            }
        }

        private char Peek()
        {
            return _pos < _text.Length ? _text[_pos] : '\0';
        }

        private char Next()
        {
            if (_pos >= _text.Length)
            {
                throw Error("unexpected end");
            }

            return _text[_pos++];
        }

        private FormatException Error(string what)
        {
            return new FormatException($"JSON: {what} at position {_pos}.");
        }
    }
}
