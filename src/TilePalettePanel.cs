using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace MELLAFEN
{
    /// <summary>
    /// Lists the tiles of every usable tileset of one kind, in palette sort order. Picking a tile
    /// sets it on the brush the palette was opened for, if any, and raises OnTileSelected.
    /// </summary>
    public class TilePalettePanel : MonoBehaviour, ITilePaletteIconListener
    {
        public enum TilesetShowMode
        {
            All,
            OnlyDefault
        }

        [SerializeField] private TilePaletteIcon _iconPrefab;
        [SerializeField] private Transform _iconsParent;

        private readonly List<TilePaletteIcon> _icons = new List<TilePaletteIcon>();
        private readonly List<int> _tileIndexes = new List<int>();
        private CommonBrush _brush;

        public event Action<int, BaseTileset> OnTileSelected = (a, b) => { };

        /// <summary>
        /// OnlyDefault shows one entry per tileset, its brush default tile, for brushes that pick
        /// the tile themselves.
        /// </summary>
        public void ShowPalette<T>(CommonBrush brush = null, TilesetShowMode showMode = TilesetShowMode.All) where T : BaseTileset
        {
            _brush = brush;
            foreach (var icon in _icons)
            {
                Destroy(icon.gameObject);
            }
            _icons.Clear();

            var tilesets = Data.Tilesets.All
                .Where(t => t is T && !t.NotUsableInPreset)
                .OrderBy(t => t.GameEditorPaletteSortOrder);
            foreach (var tileset in tilesets)
            {
                _tileIndexes.Clear();
                if (showMode == TilesetShowMode.OnlyDefault)
                {
                    _tileIndexes.Add(tileset.GetDefaultTileForBrush());
                }
                else
                {
                    tileset.GetTileIndexesForBrush(_tileIndexes);
                }

                foreach (var tileIndex in _tileIndexes)
                {
                    var icon = Instantiate(_iconPrefab, _iconsParent, false);
                    icon.Initialize(tileIndex, tileset, this, tileset.GetTile(tileIndex) as Tile);
                    _icons.Add(icon);
                }
            }

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void TileSelected(TilePaletteIcon icon, int tileIndex, BaseTileset tileset)
        {
            _brush?.Set(tileIndex, tileset);
            OnTileSelected(tileIndex, tileset);
        }
    }
}
