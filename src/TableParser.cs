using System;
using System.Reflection;

namespace MELLAFEN
{
    // Table format read by the config parsers (see ConfigLoader.LoadSpecificFile), in the
    // Resources/config_*.txt files; one line per row, cells separated by one tab (<tab> below):
    //   #actors                    the table key, matched by the parsers (whole key or part of it)
    //   Id<tab>Gender              header row: the names of the record's properties
    //   soldier<tab>Male           one record per line; each cell is parsed by ParseHelper for
    //   medic<tab>Female           its property's type (lists space-separated: "a b c")
    //   #end                       closes the table (any line containing "#end")
    // A header "Property.Field" fills one field of a struct property (ExplosionRecord.Parameters).
    // Blank lines and lines starting with "//" are skipped. Every cell present is parsed, empty
    // ones too, so columns whose parser needs a value (IntRange "1 3", CellPosition...) must be
    // filled; a missing trailing cell leaves the property unset. Headers naming no property are
    // ignored. A table whose callback reads descs.GetDescriptor needs the asset
    // DescriptorsCollections/<key>_descriptors.
    // VertTableParser: one "Property<tab>value" line per property, under any header row.
    // MultiColVertTableParser: header "Property<tab>id1<tab>id2...", then lines
    // "Property<tab>value1<tab>value2...". CustomParser: every cell with its column header.

    /// <summary>
    /// Makes one T per data line of the matching tables, fills its properties by header name and
    /// hands it, with the table key and the table's descriptors, to the callback.
    /// </summary>
    public class TableParser<T> : IConfigParser where T : new()
    {
        private readonly string _tableKey;
        private readonly TableKeyComparisonMode _comparisonMode;
        private readonly Action<T, string, IDescriptorsCollection> _onRecordParsed;
        private PropertyInfo[] _columns = Array.Empty<PropertyInfo>();
        private FieldInfo[] _fields = Array.Empty<FieldInfo>();

        public TableParser(string tableKey, Action<T, string, IDescriptorsCollection> onRecordParsed)
            : this(tableKey, TableKeyComparisonMode.Equals, onRecordParsed)
        {
        }

        public TableParser(string tableKey, TableKeyComparisonMode comparisonMode, Action<T, string, IDescriptorsCollection> onRecordParsed)
        {
            _tableKey = tableKey;
            _comparisonMode = comparisonMode;
            _onRecordParsed = onRecordParsed;
        }

        public bool ValidTableKey(string tableKey)
        {
            return _comparisonMode == TableKeyComparisonMode.Contains
                ? tableKey.Contains(_tableKey)
                : tableKey == _tableKey;
        }

        public void ParseHeaders(string[] headers)
        {
            _columns = new PropertyInfo[headers.Length];
            _fields = new FieldInfo[headers.Length];
            for (var i = 0; i < headers.Length; i++)
            {
                string[] path = headers[i].Split('.');
                _columns[i] = FindProperty(path[0]);
                _fields[i] = path.Length > 1 ? _columns[i]?.PropertyType.GetField(path[1].Trim()) : null;
            }
        }

        public void ParseLine(string[] parsed, string currentHeader, IDescriptorsCollection descriptorsCollection)
        {
            var record = new T();
            for (var i = 0; i < parsed.Length && i < _columns.Length; i++)
            {
                if (_fields[i] != null)
                {
                    object value = _columns[i].GetValue(record);
                    _fields[i].SetValue(value, ParseHelper.ParseByType(_fields[i].FieldType, parsed[i]));
                    _columns[i].SetValue(record, value);
                }
                else if (_columns[i] != null)
                {
                    SetValue(record, _columns[i], parsed[i]);
                }
            }

            _onRecordParsed(record, currentHeader, descriptorsCollection);
        }

        /// <summary>
        /// The instance property of T (or of its bases, any access) named by a header cell; null
        /// when T has none. Shared with the vertical parsers of the same T.
        /// </summary>
        internal static PropertyInfo FindProperty(string name)
        {
            var property = typeof(T).GetProperty(name.Trim(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return property != null && property.CanWrite ? property : null;
        }

        internal static void SetValue(object target, PropertyInfo property, string data)
        {
            property.SetValue(target, ParseHelper.ParseByType(property.PropertyType, data));
        }
    }
}
