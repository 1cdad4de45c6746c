using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// One tile of a tileset in the editor: a palette entry or a tile slot of a generation plan.
    /// </summary>
    public class TilePaletteIcon : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image _icon;

        private ITilePaletteIconListener _listener;
        private int _tileIndex;
        private BaseTileset _tileset;

        public void Initialize(int tileIndex, BaseTileset tileset, ITilePaletteIconListener listener, Tile tile)
        {
            _tileIndex = tileIndex;
            _tileset = tileset;
            _listener = listener;
            _icon.sprite = tile != null ? tile.sprite : null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _listener?.TileSelected(this, _tileIndex, _tileset);
        }
    }
}
