using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Marks the map cell under the mouse in the editor. It turns to the blocked colour where the
    /// current brush cannot paint and to the fence sprite while fences are being placed.
    /// </summary>
    public class BrushCursor : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private Sprite _normalSprite;
        [SerializeField] private Sprite _fenceSprite;
        [SerializeField] private Color _normalColor = Color.white;
        [SerializeField] private Color _blockedColor = Color.red;

        [Inject(false)] private readonly MapRenderer _mapRenderer;

        public void Block(bool isBlocked)
        {
            _renderer.color = isBlocked ? _blockedColor : _normalColor;
        }

        public void SetFenceMode(bool fenceMode)
        {
            _renderer.sprite = fenceMode ? _fenceSprite : _normalSprite;
        }

        private void Update()
        {
            if (_mapRenderer == null)
            {
                return;
            }
            transform.position = _mapRenderer.ConvertPosToWorld(_mapRenderer.GetCellUnderCursor(), Vector2.zero);
        }
    }
}
