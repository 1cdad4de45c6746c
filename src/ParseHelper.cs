/*
 * Converts space-separated text into typed values and back. ParseByType looks the target type up
 * in the _parsersByType table first, then handles any List<> by splitting the text into items,
 * then handles enums by name. ParseGenericListByType reads _typesToSpaces to know how many spaces
 * a single list item may hold. ConvertToString is the reverse direction: enums and primitives are
 * formatted with the invariant culture, and the types in _stringConverters produce text the
 * matching parsers accept. Helpers for perk grade suffixes and for collecting distinct Unicode
 * code points share only the numeric parsers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Object = System.Object;

using UnityEngine;

namespace MELLAFEN
{
    public static class ParseHelper
    {
        /// <summary>
        /// Parser per exact target type, consulted before the List&lt;&gt; and enum fallbacks in
        /// ParseByType. The numeric parsers turn null or empty text into zero. DateTime is read as
        /// the Int64 text written by ToBinary in _stringConverters, so the two must stay in step.
        /// </summary>
        private static readonly Dictionary<Type, Func<string, Object>> _parsersByType = new()
        {
            {typeof(bool), s => ParseBool(s)},
            {typeof(int), s => ParseInt(s)},
            {typeof(byte), s => ParseByte(s)},
            {typeof(short), s => ParseShort(s)},
            {typeof(float), s => ParseFloat(s)},
            {typeof(double), s => ParseDouble(s)},
            {typeof(string), s => s},

            {typeof(int[]), s => ParseIntArray(s)},
            {typeof(float[]), s => ParseFloatArray(s)},

            {typeof(CellPosition), s => ParseCellPosition(s)},
            {typeof(ItemQuantity), s => ParseItemQuantity(s)},
            {typeof(IntRange), s => ParseIntRange(s)},
            {typeof(Vector2), s => ParseVector2(s)},
            {typeof(List<Tuple<float, string>>), s => ParseItemsDrop(s)},
            {typeof(List<Tuple<float, ProceduralMissionType>>), s => ParseMissionTypes(s)},
            {typeof(List<DmgResist>), s => ParseResistTable(s)},
            {typeof(Dictionary<string, float>), s => ParseStringFloatDict(s)},
            {typeof(Dictionary<string, int>), s => ParseStringIntDict(s)},
            {typeof(Dictionary<string, string>), s => ParseStringStringDict(s)},
            {typeof(Dictionary<ItemClass, float>), s => ParseEnumFloatDict<ItemClass>(s)},
            {typeof(Dictionary<WeaponClass, float>), s => ParseEnumFloatDict<WeaponClass>(s)},
            {typeof(Dictionary<ArmorClass, float>), s => ParseEnumFloatDict<ArmorClass>(s)},
            {typeof(Dictionary<AugmentationClass, float>), s => ParseEnumFloatDict<AugmentationClass>(s)},
            {typeof(Dictionary<HazardType, float>), s => ParseEnumFloatDict<HazardType>(s)},
            {typeof(Color), s => ParseColor(s)},
            
            {typeof(DmgInfo), s => ParseDamage(s)},
            {typeof(Guid), s => ParseGuid(s)},
            {typeof(PerkParameter), s => PerkParameter.Parse(s)},
            {typeof(DateTime), s => DateTime.FromBinary(Convert.ToInt64(s))},
            {typeof(List<MagnumParameterModifier>), s => ParseSpaceshipParameterModifiers(s)}
        };

        /// <summary>
        /// Types that should take more string items figured from space (need for multi items lists)
        /// </summary>
        private static readonly Dictionary<Type, int> _typesToSpaces = new()
        {
            {typeof(PerkParameter), 1},
            {typeof(ItemQuantity), 1}
        };

        /// <summary>
        /// Formatters for non-primitive types, each producing the layout its parser reads back.
        /// CellPosition and ItemQuantity become two space-separated tokens, Vector2 uses a '.'
        /// decimal point, and Color becomes "#RRGGBBAA" for ColorUtility.TryParseHtmlString.
        /// </summary>
        private static readonly Dictionary<Type, Func<Object, string>> _stringConverters = new()
        {
            {typeof(string), s => (string) s},
            {typeof(DateTime), s => ((DateTime)s).ToBinary().ToString()},
            {typeof(CellPosition), s => $"{((CellPosition)s).X} {((CellPosition)s).Y}"},
            {typeof(ItemQuantity), s => $"{((ItemQuantity)s).ItemId} {((ItemQuantity)s).Count}"},
            {typeof(Vector2), s => $"{((Vector2)s).x.ToString(CultureInfo.InvariantCulture)} {((Vector2)s).y.ToString(CultureInfo.InvariantCulture)}"},
            {typeof(Color), s => $"#{ColorUtility.ToHtmlStringRGBA((Color)s)}"}
        };

        public static bool HasParserForType(Type type)
        {
            // Checks only enums and table entries, so a List<T> absent from the table reports
            // false here even though ParseByType would still split and parse it.
            return type.IsEnum || _parsersByType.ContainsKey(type);
        }

        public static bool CanConvertToString(Type type)
        {
            // Primitives need no table entry because ConvertToString formats them with
            // Convert.ToString.
            return type.IsEnum || type.IsPrimitive || _stringConverters.ContainsKey(type);
        }

        /// <summary>
        /// Resolution order is table, then generic List&lt;&gt;, then enum. An unsupported type is
        /// logged and yields null rather than throwing.
        /// </summary>
        public static object ParseByType(Type type, string data)
        {
            if (_parsersByType.TryGetValue(type, out var function))
            {
                try
                {
                    return function(data);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed parse type {type} with data {data}.");
                    Debug.LogError(e);
                    // Rethrows after logging so the caller still sees the original exception and
                    // stack trace.
                    throw;
                }
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return ParseGenericListByType(type, data);
            }

            if (type.IsEnum)
            {
                // Empty text yields the enum's zero value. Otherwise Enum.Parse matches names
                // case-sensitively and throws on an unknown name, and this path has no logging
                // wrapper.
                return string.IsNullOrEmpty(data) ? Activator.CreateInstance(type) : Enum.Parse(type, data);
            }

            Debug.LogError($"Failed parse type {type}, data {data}, unsupported type!");
            return null;
        }

        public static string ConvertToString(Object obj)
        {
            // obj must not be null, because GetType on null throws NullReferenceException.
            var type = obj.GetType();
            if (type.IsEnum || type.IsPrimitive)
            {
                // Invariant culture keeps a '.' decimal point, matching ParseFloat and
                // ParseDouble.
                return Convert.ToString(obj, CultureInfo.InvariantCulture);
            }

            if (_stringConverters.TryGetValue(type, out var function))
            {
                return function(obj);
            }

            // Types with no converter return null rather than throwing.
            return null;
        }

        /// <summary>
        /// Builds a List&lt;itemType&gt; by reflection and parses each item through ParseByType.
        /// Example: for List&lt;ItemQuantity&gt;, typesSpaces is 1 and "gold 5 wood 3" splits at
        /// every second space into "gold 5" and "wood 3".
        /// </summary>
        private static Object ParseGenericListByType(Type type, string data)
        {
            var itemType = type.GetGenericArguments()[0];
            var listType = typeof(List<>).MakeGenericType(itemType);
            var list = (IList) Activator.CreateInstance(listType);

            if (string.IsNullOrEmpty(data))
            {
                return list;
            }

            var spacesCount = data.Count(c => c == ' ');
            // Item types missing from _typesToSpaces leave typesSpaces at 0, meaning a
            // single-token item.
            _typesToSpaces.TryGetValue(itemType, out var typesSpaces);

            // When the whole string holds exactly one item's worth of spaces it is a single item.
            // Examples: "gold 5" for ItemQuantity, or a spaceless token for a one-token type.
            if (spacesCount == -1 || spacesCount == typesSpaces)
            {
                list.Add(ParseByType(itemType, data));
                return list;
            }

            // Single-token items, so every space separates items. Consecutive spaces produce empty
            // tokens that are still parsed.
            if (typesSpaces == 0)
            {
                foreach (var item in data.Split(' '))
                {
                    list.Add(ParseByType(itemType, item));
                }

                return list;
            }

            var itemStart = 0;
            var itemSpaces = 0;
            for (var i = 0; i < data.Length; i++)
            {
                if (data[i] == ' ')
                {
                    itemSpaces += 1;
                    // Every (typesSpaces + 1)-th space closes an item. The space itself is
                    // excluded, since the substring ends at i and the next item starts at i + 1.
                    if (itemSpaces == (typesSpaces + 1))
                    {
                        Add(i);
                        itemStart = i + 1;
                        itemSpaces = 0;
                    }
                }
            }

            // The last item has no trailing space and runs to the end of the string.
            Add(data.Length);

            return list;

            // The local function captures itemStart, so it reads the current start of the item
            // being closed.
            void Add(int end)
            {
                list.Add(ParseByType(itemType, data.Substring(itemStart, end - itemStart)));
            }
        }

        public static string ParseId(string id)
        {
            // Only applies when the first character is '*'. Trim then removes asterisks from both
            // ends, so "*sword*" and "**sword" both become "sword", while "sword*" is returned
            // unchanged.
            return id.Length > 0 && id[0] == '*' ? id.Trim('*') : id;
        }

        public static Color ParseColor(string val)
        {
            // The success flag is ignored, so unparseable text does not throw; the caller gets
            // whatever color the out parameter holds.
            ColorUtility.TryParseHtmlString(val, out var color);
            return color;
        }

        public static CellPosition ParseCellPosition(string val)
        {
            // Needs at least two tokens, otherwise indexing throws IndexOutOfRangeException. Any
            // extra tokens are ignored.
            var s = val.Split(' ');
            var x = ParseInt(s[0]);
            var y = ParseInt(s[1]);
            return new CellPosition(x, y);
        }

        public static IntRange ParseIntRange(string val)
        {
            // Same two-token layout as ParseCellPosition, read as minimum then maximum.
            var s = val.Split(' ');
            var min = ParseInt(s[0]);
            var max = ParseInt(s[1]);
            return new IntRange(min, max);
        }

        public static ItemQuantity ParseItemQuantity(string val)
        {
            var itemId = string.Empty;
            // The count defaults to 1 when the text is just an id: "gold" gives ("gold", 1) and
            // "gold 5" gives ("gold", 5).
            var quantity = 1;

            if (!val.Contains(' '))
            {
                itemId = val;
            }
            else
            {
                var s = val.Split(' ');
                itemId = s[0];
                quantity = ParseInt(s[1]);
            }


            return new ItemQuantity(itemId, quantity);
        }

        public static Vector2 ParseVector2(string val)
        {
            // Empty text maps to Vector2.zero instead of failing on the missing second token.
            if (string.IsNullOrEmpty(val))
            {
                return Vector2.zero;
            }

            var s = val.Split(' ');
            var x = ParseFloat(s[0]);
            var y = ParseFloat(s[1]);
            return new Vector2(x, y);
        }

        public static List<MagnumParameterModifier> ParseSpaceshipParameterModifiers(string val)
        {
            var modifiers = new List<MagnumParameterModifier>();
            // Expects consecutive triples of parameter name, operator and value. Empty text gives
            // one empty token, the loop never runs, and the result is an empty list.
            var items = val.Split(' ');

            // The bound is only Length - 1, so a trailing group of two tokens would still enter
            // the loop and index past the end. Keep the token count a multiple of three.
            for (var i = 0; i < items.Length - 1; i += 3)
            {
                var parameter = (MagnumParameter)Enum.Parse(typeof(MagnumParameter), items[i]);
                var operation = ParseOperationType(items[i + 1]);
                var value = ParseFloat(items[i + 2]);
                modifiers.Add(new MagnumParameterModifier(parameter, operation, value));
            }

            return modifiers;
        }

        public static OperationType ParseOperationType(string val)
        {
            // Only "+", "-" and "*" are accepted; anything else throws FormatException, which
            // ParseByType logs.
            return val switch
            {
                "+" => OperationType.Add,
                "-" => OperationType.Subtract,
                "*" => OperationType.Multiply,
                _ => throw new FormatException($"Cant cast operation type {val}.")
            };
        }

        public static DmgInfo ParseDamage(string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                return new DmgInfo();
            }

            var dmg = new DmgInfo();
            var s = val.Split(' ');
            // Seven tokens give name, min, max, crit damage at index 4 and crit chance at index 6;
            // tokens at indices 3 and 5 are skipped. Any other count besides four leaves a default
            // DmgInfo.
            if (s.Length == 7)
            {
                dmg.damage = s[0];
                dmg.minDmg = ParseInt(s[1]);
                dmg.maxDmg = ParseInt(s[2]);
                dmg.critDmg = ParseFloat(s[4]);
                dmg.critChance = ParseFloat(s[6]);
            }
            else if (s.Length == 4)
            {
                // The four-token layout has no name and no crit chance, and the token at index 2
                // is skipped.
                dmg.minDmg = ParseInt(s[0]);
                dmg.maxDmg = ParseInt(s[1]);
                dmg.critDmg = ParseFloat(s[3]);
            }

            return dmg;
        }

        public static Guid ParseGuid(string val)
        {
            // The Guid constructor throws on badly formatted text; through ParseByType that
            // exception is logged and rethrown.
            return new Guid(val);
        }

        public static List<DmgResist> ParseResistTable(string val)
        {
            var resistTable = new List<DmgResist>();
            var items = val.Split(' ');
            // Reads name and percent pairs. A trailing unpaired token is dropped because of the
            // Length - 1 bound.
            for (var i = 0; i < items.Length - 1; i += 2)
            {
                resistTable.Add(new DmgResist { damage = items[i], resistPercent = ParseFloat(items[i + 1]) });
            }

            return resistTable;
        }

        public static Dictionary<string, int> ParseStringIntDict(string val)
        {
            var resultDict = new Dictionary<string, int>();
            if (string.IsNullOrEmpty(val))
            {
                return resultDict;
            }


            // A lone key without a value is kept with a count of 0.
            if (val.IndexOf(' ') == -1)
            {
                resultDict.Add(val, 0);
                return resultDict;
            }

            var items = val.Split(' ');
            for (var i = 0; i < items.Length - 1; i += 2)
            {
                var key = items[i];
                var value = ParseInt(items[i + 1]);
                // Repeated keys are summed: "a 2 a 3" gives a = 5. A trailing unpaired key is
                // dropped.
                if (resultDict.ContainsKey(key))
                {
                    resultDict[key] += value;
                }
                else
                {
                    resultDict.Add(key, value);
                }
            }

            return resultDict;
        }

        public static Dictionary<string, float> ParseStringFloatDict(string val)
        {
            var resultDict = new Dictionary<string, float>();
            if (string.IsNullOrEmpty(val))
            {
                return resultDict;
            }

            if (val.IndexOf(' ') == -1)
            {
                resultDict.Add(val, 0);
                return resultDict;
            }

            var items = val.Split(' ');
            for (var i = 0; i < items.Length - 1; i += 2)
            {
                // Unlike the int version, a repeated key makes Dictionary.Add throw
                // ArgumentException.
                resultDict.Add(items[i], ParseFloat(items[i + 1]));
            }

            return resultDict;
        }

        public static Dictionary<T, float> ParseEnumFloatDict<T>(string val) where T : Enum
        {
            var resultDict = new Dictionary<T, float>();
            if (string.IsNullOrEmpty(val))
            {
                return resultDict;
            }

            if (val.IndexOf(' ') == -1)
            {
                // Key names go through Enum.Parse, which is case-sensitive. A repeated key throws,
                // as in ParseStringFloatDict.
                resultDict.Add((T)Enum.Parse(typeof(T), val), 0);
                return resultDict;
            }

            var items = val.Split(' ');
            for (var i = 0; i < items.Length - 1; i += 2)
            {
                resultDict.Add((T)Enum.Parse(typeof(T), items[i]), ParseFloat(items[i + 1]));
            }

            return resultDict;
        }

        public static Dictionary<string, string> ParseStringStringDict(string val)
        {
            var resultDict = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(val))
            {
                return resultDict;
            }

            var items = val.Split(' ');
            for (var i = 0; i < items.Length; i += 2)
            {
                // "a 1 a 2 b" gives a = "2" and b = "": later pairs overwrite earlier ones, and an
                // unpaired last key maps to an empty string.
                if (i + 1 < items.Length)
                {
                    var key = items[i];
                    var value = items[i + 1];
                    resultDict[key] = value;   //overwriting is allowed
                }
                else
                {
                    resultDict[items[i]] = string.Empty;
                }
            }

            return resultDict;
        }

        public static bool ParseBool(string val)
        {
            // Case-insensitive match on "true"; any other text yields false, and null throws.
            return val.ToLower().Equals("true");
        }

        public static int ParseInt(string val)
        {
            // Null or empty gives 0. Non-numeric text makes Convert.ToInt32 throw FormatException.
            return string.IsNullOrEmpty(val) ? 0 : Convert.ToInt32(val);
        }

        public static byte ParseByte(string val)
        {
            return string.IsNullOrEmpty(val) ? (byte)0 : Convert.ToByte(val);
        }

        public static short ParseShort(string val)
        {
            return string.IsNullOrEmpty(val) ? (short)0 : Convert.ToInt16(val);
        }

        public static float ParseFloat(string val)
        {
            // Invariant culture, so the decimal separator is '.' whatever the system locale.
            return string.IsNullOrEmpty(val) ? 0 : Convert.ToSingle(val, CultureInfo.InvariantCulture);
        }

        public static double ParseDouble(string val)
        {
            return string.IsNullOrEmpty(val) ? 0 : Convert.ToDouble(val, CultureInfo.InvariantCulture);
        }

        public static int[] ParseIntArray(string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                // Empty text returns null rather than an empty array, so callers must handle null.
                return null;
            }

            var valSplit = val.Split(' ');
            if (valSplit.Length == 0)
            {
                return new[] { ParseInt(val) };
            }

            // One element per token, and empty tokens become 0: "1  2" gives [1, 0, 2].
            var intVal = new int[valSplit.Length];
            for (var i = 0; i < valSplit.Length; i++)
            {
                intVal[i] = ParseInt(valSplit[i]);
            }

            return intVal;
        }

        public static float[] ParseFloatArray(string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                // Same null-for-empty rule as ParseIntArray.
                return null;
            }

            var valSplit = val.Split(' ');
            if (valSplit.Length == 0)
            {
                return new[] { ParseFloat(val) };
            }

            // Empty tokens from doubled spaces become 0.0f, as in ParseIntArray.
            var floatVal = new float[valSplit.Length];
            for (var i = 0; i < valSplit.Length; i++)
            {
                floatVal[i] = ParseFloat(valSplit[i]);
            }

            return floatVal;
        }

        /// <summary>
        /// Pairs are read as "name chance" but stored as (chance, name): "gem 0.25 coin 0.5" gives
        /// [(0.25, "gem"), (0.5, "coin")]. Empty text gives an empty list, and a trailing unpaired
        /// name is dropped.
        /// </summary>
        public static List<Tuple<float, string>> ParseItemsDrop(string val)
        {
            var resultList = new List<Tuple<float, string>>();
            var items = val.Split(' ');

            // A single non-empty token is rejected outright instead of being treated as a name
            // with no chance.
            if (!string.IsNullOrEmpty(val) && items.Length == 1)
            {
                throw new NotImplementedException(
                    $"Failed to parse List<Tuple<float, string>>, input string does not contains spaces: {val}.");
            }

            for (var i = 0; i < items.Length - 1; i += 2)
            {
                var key = items[i];
                var value = ParseFloat(items[i + 1]);
                resultList.Add(new Tuple<float, string>(value, key));
            }

            return resultList;
        }

        public static List<Tuple<float, ProceduralMissionType>> ParseMissionTypes(string val)
        {
            // Reuses the pair parsing, then converts each name to ProceduralMissionType; an
            // unknown name makes Enum.Parse throw.
            var strings = ParseItemsDrop(val);
            var resultList = new List<Tuple<float, ProceduralMissionType>>(strings.Count);
            foreach (var item in strings)
            {
                resultList.Add(new Tuple<float, ProceduralMissionType>(item.Item1, (ProceduralMissionType)Enum.Parse(typeof(ProceduralMissionType), item.Item2)));
            }

            return resultList;
        }

        public static string ToPerkIdWithGrade(this string id, int level)
        {
            // Levels 1 to 4 append a grade suffix, so ("x", 2) gives "x_advanced"; any other level
            // returns the id unchanged.
            return level switch
            {
                1 => id + "_basic",
                2 => id + "_advanced",
                3 => id + "_master",
                4 => id + "_legend",
                _ => id
            };
        }

        /// <summary>
        /// Reverse of ToPerkIdWithGrade. Grade suffixes are checked first, then the talent_, rank_
        /// and ultimate_ prefixes, and the first match wins. Matching is by substring anywhere in
        /// the id, and Replace removes every occurrence, so "a_basic_b" gives perkTag "a_b".
        /// </summary>
        public static void GetGradeByPerkId(string perkId, out int level, out string perkTag, out string grade)
        {

            if (perkId.IndexOf("_basic") != -1)
            {
                level = 1;
                perkTag = perkId.Replace("_basic", string.Empty);
                grade = "basic";
                return;
            }

            if (perkId.IndexOf("_advanced") != -1)
            {
                level = 2;
                perkTag = perkId.Replace("_advanced", string.Empty);
                grade = "advanced";
                return;
            }

            if (perkId.IndexOf("_master") != -1)
            {
                level = 3;
                perkTag = perkId.Replace("_master", string.Empty);
                grade = "master";
                return;
            }

            if (perkId.IndexOf("_legend") != -1)
            {
                level = 4;
                perkTag = perkId.Replace("_legend", string.Empty);
                grade = "legend";
                return;
            }

            if (perkId.IndexOf("talent_") != -1)
            {
                level = 1;
                perkTag = perkId;
                grade = "basic";
                return;
            }

            if (perkId.IndexOf("rank_") != -1)
            {
                // The rank number is offset by one: "rank_2" gives level 3. A non-numeric
                // remainder makes ParseInt throw.
                level = ParseInt(perkId.Replace("rank_", string.Empty)) + 1;
                perkTag = perkId;
                grade = "basic";
                return;
            }

            if (perkId.IndexOf("ultimate_") != -1)
            {
                level = 1;
                perkTag = perkId;
                grade = "basic";
                return;
            }

            // Unrecognised ids get level -1, the id itself as tag and an empty grade.
            level = -1;
            perkTag = perkId;
            grade = string.Empty;
        }

        /// <summary>
        /// Appends to codes each Unicode code point of value that is not already present, without
        /// clearing existing entries. A high surrogate must be followed by its low surrogate,
        /// otherwise value[i + 1] or ConvertToUtf32 throws.
        /// </summary>
        public static void ParseTextToCodes(string value, List<int> codes)
        {
            for (int i = 0; i < value.Length; i++)
            {
                char[] charactersInsideTextOnIndex;
                char character = value[i];

                if (char.IsHighSurrogate(character))
                {
                    charactersInsideTextOnIndex = new char[] { character, value[i + 1] };
                }
                else if (char.IsLowSurrogate(character))
                {
                    // A low surrogate was already combined with the high surrogate before it, so
                    // it is skipped.
                    continue;
                }
                else
                {
                    charactersInsideTextOnIndex = new char[] { character };
                }

                int unicode;
                if (charactersInsideTextOnIndex.Length > 1)
                {
                    unicode = char.ConvertToUtf32(charactersInsideTextOnIndex[0], charactersInsideTextOnIndex[1]);
                }
                else
                {
                    unicode = charactersInsideTextOnIndex[0];
                }

                if (codes.IndexOf(unicode) == -1)
                {
                    codes.Add(unicode);
                }
            }
        }
    }
}
