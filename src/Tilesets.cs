/*
 * Registry of all tileset descriptors, built once from a DescriptorsCollection. Tilesets can be
 * looked up by Id, by name through the collection, by ShortId through a dictionary, or by liquid
 * colour. The system tileset is found under a fixed descriptor id at construction.
 * GetDefaultTile<T> searches the global Data.Tilesets registry, not this instance's list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public class Tilesets
    {
        private const string SysTilesetId = "SysTileset";

        private DescriptorsCollection _descriptors;
        private List<BaseTileset> _all;
        private Dictionary<short, BaseTileset> _shortIdsToTilesets;

        public IEnumerable<BaseTileset> All => _all;
        public SysTileset SysTileset { get; private set; }

        public Tilesets(DescriptorsCollection descriptors)
        {
            _descriptors = descriptors;
            _all = new List<BaseTileset>();
            _shortIdsToTilesets = new Dictionary<short, BaseTileset>();
            
            // Every descriptor must be a BaseTileset with a distinct ShortId. A non-tileset
            // descriptor casts to null and fails on ShortId, and a repeated ShortId makes
            // Dictionary.Add throw.
            foreach (var descriptor in _descriptors.Descriptors)
            {
                var baseTileset = descriptor as BaseTileset;
                _all.Add(baseTileset);
                _shortIdsToTilesets.Add(baseTileset.ShortId, baseTileset);
            }

            // If the descriptor is missing or is not a SysTileset, SysTileset stays null; only the
            // missing case is logged.
            if (descriptors.TryGetDescriptor(SysTilesetId, out var sysTilesetObj))
            {
                SysTileset = sysTilesetObj as SysTileset;
            }
            else
            {
                Debug.LogError("Error: no sys tileset in tilesets descriptors collection.");
            }
        }

        public BaseTileset GetById(string id)
        {
            // Linear scan in descriptor order; the first matching Id wins, and null is returned if
            // none matches.
            foreach (var tileset in _all)
            {
                if (tileset.Id == id)
                {
                    return tileset;
                }
            }

            return null;
        }

        public BaseTileset GetByName(string name)
        {
            if (_descriptors.TryGetDescriptor(name, out var tilesetObj))
            {
                return tilesetObj as BaseTileset;
            }

            return null;
        }

        public BaseTileset GetByShortId(short id)
        {
            if (!_shortIdsToTilesets.TryGetValue(id, out var tileset))
            {
                return null;
            }

            return tileset;
        }

        public BloodTileset GetByLiquidType(LiquidType color)
        {
            foreach (var tileset in _all)
            {
                if (tileset is BloodTileset bloodTileset && bloodTileset.Color == color)
                {
                    return bloodTileset;
                }
            }

            return null;
        }

        public void GetDefaultTile<T>(out int tileIndex, out BaseTileset targetTileset)
        {
            List<BaseTileset> targetTilesets = new List<BaseTileset>();
            foreach (var tile in Data.Tilesets.All)
            {
                if (tile is T && !tile.NotUsableInPreset)
                {
                    targetTilesets.Add(tile);
                }
            }

            // No usable tileset of type T gives index 0 and a null tileset.
            if (targetTilesets.Count == 0)
            {
                tileIndex = 0;
                targetTileset = null;
                return;
            }

            // Example: usable tilesets with palette sort orders 5 and 2 yield the second one, and
            // tileIndex becomes its brush default, such as 10 for a BorderedSurfaceTileset.
            // OrderBy is stable, so a tie keeps the earlier tileset.
            BaseTileset firstTileset = targetTilesets.OrderBy(x => x.GameEditorPaletteSortOrder).First();
            tileIndex = firstTileset.GetDefaultTileForBrush();
            targetTileset = firstTileset;
        }
    }
}
