/*
 * Draws debug tiles onto a separate Tilemap layer at cell coordinates, always at z index zero. A
 * flag set through AllowSysTilesDrawing gates drawing by tile object, refreshing, clearing the
 * layer and clearing single tiles; while the flag is false those calls do nothing.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

namespace MELLAFEN
{
    public class DebugDataMapRenderer : MonoBehaviour, ISysTilesDrawer
    {
        public const short DEBUG_RED_TILE = 10;
        public const short DEBUG_GREEN_TILE = 11;
        public const short DEBUG_YELLOW_TILE = 12;
        public const short DEBUG_CROSS_TILE = 13;
     
        [SerializeField] private Tilemap _sysLayer;
        private bool _allowSysDrawing = true;

        /// <summary>
        /// Wipes the layer and resizes it to the map's width and height before anything is drawn,
        /// so tiles from an earlier map do not remain.
        /// </summary>
        public void Initialize(int width, int height)
        {
            _sysLayer.ClearAllTiles();
            _sysLayer.size = new Vector3Int(width, height, 0);
            _sysLayer.RefreshAllTiles();
        }
        
        public void DrawDebugTile(int x, int y, TileBase tile)
        {
            if (_allowSysDrawing)
            {
                _sysLayer.SetTile(new Vector3Int(x, y, 0), tile);
            }
        }

        /// <summary>
        /// Looks the tile up by id in the system tileset held in Data.Tilesets, with ids such as
        /// DEBUG_RED_TILE.
        /// </summary>
        public void DrawDebugTile(int x, int y, short sysTileId)
        {
            _sysLayer.SetTile(new Vector3Int(x, y, 0), Data.Tilesets.SysTileset.GetTile(sysTileId));
        }

        public void RedrawDebugLayer()
        {
            if (_allowSysDrawing)
            {
                _sysLayer.RefreshAllTiles();
            }
        }

        public void ClearDebugLayer()
        {
            if (_allowSysDrawing)
            {
                _sysLayer.ClearAllTiles();
            }
        }

        public void ClearTile(int x, int y)
        {
            if (_allowSysDrawing)
            {
                _sysLayer.SetTile(new Vector3Int(x, y, 0), null);
            }
        }

        public void AllowSysTilesDrawing(bool allow)
        {
            _allowSysDrawing = allow;
        }
    }
}
