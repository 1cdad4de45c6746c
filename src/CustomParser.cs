using System;

namespace MELLAFEN
{
    /// <summary>
    /// Hands every cell of the tables whose key contains the parser's key to the callback, as
    /// (table key, the cell's column header, cell text), leaving its meaning to the caller.
    /// </summary>
    public class CustomParser : IConfigParser
    {
        private readonly string _tableKey;
        private readonly Action<string, string, string> _onValueParsed;
        private string[] _headers = Array.Empty<string>();

        public CustomParser(string tableKey, Action<string, string, string> onValueParsed)
        {
            _tableKey = tableKey;
            _onValueParsed = onValueParsed;
        }

        public bool ValidTableKey(string tableKey)
        {
            return tableKey.Contains(_tableKey);
        }

        public void ParseHeaders(string[] headers)
        {
            _headers = headers;
        }

        public void ParseLine(string[] parsed, string currentHeader, IDescriptorsCollection descriptorsCollection)
        {
            for (var i = 0; i < parsed.Length && i < _headers.Length; i++)
            {
                _onValueParsed(currentHeader, _headers[i].Trim(), parsed[i]);
            }
        }
    }
}
