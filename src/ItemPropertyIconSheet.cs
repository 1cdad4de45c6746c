/*
 * Holds tooltip icon entries that map sprite names to sprites and tags, plus property infos looked
 * up by type. Entries are keyed by sprite name and linked to the listed spritesheets when a sprite
 * name contains a sheet's name. Both stale-entry removal and sorting rely on that link. Lookups
 * are linear searches that return the first match or a default.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace MELLAFEN {
    [CreateAssetMenu(fileName = "New Item property icon sheet", menuName = "Data/ItemPropertyIconSheet")]
    public class ItemPropertyIconSheet : ScriptableObject {
        [SerializeField]
        private List<Texture2D> _spritesheets = new List<Texture2D>();
        [SerializeField]
        private List<TooltipIconEntry> _entries = new List<TooltipIconEntry>();
        public ItemPropertyInfo[] Items = default!;

        [SerializeField]
        private float _iconWidth = 11f;
        [SerializeField]
        private float _iconHeight = 11f;

        public IEnumerable<Texture2D> Spritesheets => _spritesheets;
        public IEnumerable<TooltipIconEntry> Entries => _entries;

        public float IconWidth => _iconWidth;
        public float IconHeight => _iconHeight;

        public void CreateOrRefreshEntry(Sprite sprite) {
            for(int i = 0; i < _entries.Count; i++) {
                if(_entries[i].SpriteName.Equals(sprite.name)) {
                    var item = _entries[i];
                    item.Sprite = sprite;
                    // The changed copy is written back, so the change reaches the list when
                    // entries are value types.
                    _entries[i] = item;
                    return;
                }
            }

            // A new sprite starts with an empty tag until UpdateTag sets one.
            _entries.Add(new TooltipIconEntry {
                Sprite = sprite,
                SpriteName = sprite.name,
                Tag = string.Empty
            });
        }

        public TooltipIconEntry GetEntry(string spriteName) {
            for(int i = 0; i < _entries.Count; i++) {
                if(_entries[i].SpriteName.Equals(spriteName))
                    return _entries[i];
            }

            return default;
        }

        public Sprite? GetSpriteByTag(string tag) {
            for(int i = 0; i < _entries.Count; i++) {
                if(_entries[i].Tag.Equals(tag))
                    return _entries[i].Sprite;
            }

            return null;
        }

        /// <summary>
        /// Does nothing when no entry has that sprite name.
        /// </summary>
        public void UpdateTag(string spriteName, string tag) {
            for(int i = 0; i < _entries.Count; i++) {
                if(_entries[i].SpriteName.Equals(spriteName)) {
                    var item = _entries[i];
                    item.Tag = tag;
                    _entries[i] = item;
                    return;
                }
            }
        }

        public void RemoveDeprecatedEntries() {
            // Walking backward keeps RemoveAt from shifting entries not yet visited. An entry
            // survives only if its sprite name contains the name of a listed sheet, so an empty
            // sheet list removes every entry.
            for(int i = _entries.Count - 1; i >= 0; i--) {
                bool found = false;
                foreach(var tex in Spritesheets) {
                    if(_entries[i].SpriteName.Contains(tex.name)) {
                        found = true;
                        break;
                    }
                }

                if(!found)
                    _entries.RemoveAt(i);
            }
        }

        public void SortEntriesBySpriteName() {
            var spritesheetOrder = new Dictionary<string, int>();
            int order = 1;
            // Sheet order follows the list, starting at 1; a repeated sheet name makes
            // Dictionary.Add throw.
            foreach(var sheet in Spritesheets)
                spritesheetOrder.Add(sheet.name, order++);

            int GetOrderForSpritesheet(string spriteName) {
                foreach(var kvp in spritesheetOrder) {
                    if(spriteName.Contains(kvp.Key))
                        return kvp.Value;
                }

                // Sprites that belong to no listed sheet get -1, so they sort before all others.
                return -1;
            }

            _entries.Sort((a, b) => {
                int orderA = GetOrderForSpritesheet(a.SpriteName);
                int orderB = GetOrderForSpritesheet(b.SpriteName);
                if(orderA != orderB)
                    return orderA.CompareTo(orderB);

                // Within one sheet, entries compare numerically by the first run of digits in the
                // name, so icons_3 comes before icons_12.
                int finalA = ParseHelper.ParseInt(Regex.Match(a.SpriteName, @"\d+").Value);
                int finalB = ParseHelper.ParseInt(Regex.Match(b.SpriteName, @"\d+").Value);
                return finalA.CompareTo(finalB);
            });
        }

        public ItemPropertyInfo GetInfo(ItemPropertyType type) {
            for(int i = 0; i < Items.Length; i++) {
                if(Items[i].Type == type)
                    return Items[i];
            }

            // A type with no matching info returns the default value.
            return default(ItemPropertyInfo);
        }
    }
}
