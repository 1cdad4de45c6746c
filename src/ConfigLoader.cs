/*
 * Reads tab-separated config text assets from Resources in a fixed order and hands their tables to
 * registered parsers. Each file is scanned line by line. A line starting with '#' opens a table
 * and picks a parser. The next usable line goes to that parser as headers, later rows go to
 * ParseLine, and a line containing "#end" closes the table. Parsers have to be added with
 * AddParser before Load, because table keys are matched only against parsers already in the list.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace MELLAFEN
{
    public class ConfigLoader
    {
        /// <summary>
        /// Parsers in registration order. When several accept the same table key, the one added
        /// last is used, because the matching loop keeps going after the first hit.
        /// </summary>
        private readonly List<IConfigParser> _parsers = new List<IConfigParser>();

        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check even when nobody
        /// subscribed.
        /// </summary>
        public event Action<string, DescriptorsCollection> OnDescriptorsLoaded =
            (a, b) => { };

        public void AddParser(IConfigParser parser)
        {
            _parsers.Add(parser);
        }
        
        /// <summary>
        /// Files are read one after another in the listed order. A missing file throws, and the
        /// files after it are not loaded.
        /// </summary>
        public void Load()
        {
            LoadSpecificFile("config_globals");
            LoadSpecificFile("config_difficulty");
            LoadSpecificFile("config_items");
            LoadSpecificFile("config_items_properties");
            LoadSpecificFile("config_items_drops");
            LoadSpecificFile("config_units");
            LoadSpecificFile("config_units_drops");
            LoadSpecificFile("config_wounds");
            LoadSpecificFile("config_mercenaries");
            LoadSpecificFile("config_spacesandbox");
            LoadSpecificFile("config_questlines");
            LoadSpecificFile("config_barter");
            LoadSpecificFile("config_magnum");
            LoadSpecificFile("config_events");
            LoadSpecificFile("config_keybinding");
        }

        public void LoadSpecificFile(string path)
        {
            var configData = CustomResources.Load(path) as TextAsset;
            // A missing or non-text asset stops loading of this file with an exception, before any
            // of its lines are parsed.
            if (configData == null)
            {
                throw new NotImplementedException($"Failed open {path} in Resources folder.");
            }

            var lines = configData.text.Split('\n');
            bool nextLineHeaderPos = false;
            string tableKey = string.Empty;
            DescriptorsCollection descriptors = null;
            IConfigParser currentParser = null;
            foreach (var line in lines)
            {
                // Skips lines that are empty or hold only the '\r' left by splitting CRLF text on
                // '\n'. A line of spaces or tabs is not skipped.
                if (string.IsNullOrEmpty(line.TrimEnd('\r')))
                {
                    continue;
                }

                // Only lines whose first two characters are "//" count as comments. An indented
                // "//" is treated as data.
                if (line.Length >= 2 && line[0] == '/' && line[1] == '/')
                {
                    // comments
                    continue;
                }

                // This check comes before the "#end" and '#' checks, so the first line after a
                // table opener is always taken as headers, whatever it contains.
                if (nextLineHeaderPos)
                {
                    nextLineHeaderPos = false;
                    currentParser.ParseHeaders(SplitLine(line));
                    continue;
                }

                // Matches "#end" anywhere in the line. Clearing the parser and descriptors makes
                // later rows be ignored until the next table opener.
                if (line.Contains("#end"))
                {
                    currentParser = null;
                    descriptors = null;
                    continue;
                }
                if (line[0] == '#')
                {
                    // Strips tabs, line breaks and '#' from both ends, so "#units\t\r" becomes the
                    // key "units".
                    tableKey = line.Trim('\t', '\r', '\n', '#');
                    foreach (var parser in _parsers)
                    {
                        if (parser.ValidTableKey(tableKey))
                        {
                            nextLineHeaderPos = true;
                            currentParser = parser;
                        }
                    }
                    // For key "units" this loads "DescriptorsCollections/units_descriptors". When
                    // no such asset exists, rows get null descriptors and no event is raised.
                    descriptors = CustomResources.Load<DescriptorsCollection>($"DescriptorsCollections/{tableKey}_descriptors");
                    if (descriptors != null)
                    {
                        OnDescriptorsLoaded(tableKey, descriptors);
                    }
                    continue;
                }

                // Rows outside any table, or in a table that no parser claimed, are dropped by the
                // null-conditional call.
                currentParser?.ParseLine(SplitLine(line), tableKey, descriptors);
            }
        }

        private string[] SplitLine(string s)
        {
            // Removes every CR and LF, then splits on tabs and keeps empty cells, so "a\t\tb\r"
            // gives ["a", "", "b"].
            return Regex.Replace(s, @"\n|\r", string.Empty).Split('\t');
        }
    }
}
