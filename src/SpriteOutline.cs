using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Outline of a sprite drawn by the sprite's material: shown while this component is enabled,
    /// in the colour set through color. Subclasses may show the outline another way.
    /// </summary>
    public class SpriteOutline : MonoBehaviour
    {
        private static readonly int _outlineId = Shader.PropertyToID("_Outline");
        private static readonly int _outlineColorId = Shader.PropertyToID("_OutlineColor");

        [SerializeField] private Color _color = Color.white;

        private SpriteRenderer _spriteRenderer;

        /// <summary>
        /// A new colour shows at once if the outline is on.
        /// </summary>
        public Color color
        {
            get => _color;
            set
            {
                _color = value;
                if (enabled)
                {
                    UpdateOutline(true);
                }
            }
        }

        private void OnEnable()
        {
            UpdateOutline(true);
        }

        private void OnDisable()
        {
            UpdateOutline(false);
        }

        protected virtual void UpdateOutline(bool outline)
        {
            if (_spriteRenderer == null)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
                if (_spriteRenderer == null)
                {
                    return;
                }
            }

            var material = _spriteRenderer.material;
            if (material == null)
            {
                return;
            }

            material.SetFloat(_outlineId, outline ? 1f : 0f);
            material.SetColor(_outlineColorId, _color);
        }
    }
}
