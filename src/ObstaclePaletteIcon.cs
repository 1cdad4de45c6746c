using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// A map object in the editor: the current object brush, a door or ladder slot of a generation
    /// plan, or one entry of the object palette. It shows the prefab's sprite, if it has one.
    /// </summary>
    public class ObstaclePaletteIcon : SelectableBrushIcon
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Text _label;

        private IObstaclePaletteIconListener _listener;
        private string _id;

        public void Initialize(string id, IObstaclePaletteIconListener listener, MapObstacle prefab, TileBrushMode brushMode)
        {
            _id = id;
            _listener = listener;
            BrushMode = brushMode;
            var spriteRenderer = prefab != null ? prefab.GetComponentInChildren<SpriteRenderer>() : null;
            _icon.sprite = spriteRenderer != null ? spriteRenderer.sprite : null;
            _label.text = id;
        }

        protected override void Clicked()
        {
            _listener?.ObjectSelected(this, _id);
        }
    }
}
