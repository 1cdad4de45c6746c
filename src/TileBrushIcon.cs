using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// A tile brush icon; it previews the tile its brush currently paints.
    /// </summary>
    public class TileBrushIcon : SelectableBrushIcon
    {
        [SerializeField] private Image _icon;

        private IBrushSelectedListener _listener;

        public void Initialize(IBrushSelectedListener listener, CommonBrush brush, TileBrushMode brushMode)
        {
            _listener = listener;
            BrushMode = brushMode;
            _icon.sprite = (brush.CurrentTileset?.GetTile(brush.CurrentTileIndex) as Tile)?.sprite;
        }

        protected override void Clicked()
        {
            _listener?.TileBrushSelected(this);
        }
    }
}
