// Stands in for the engine's UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, RawImage and the legacy Text. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Color _color = Color.white;

        public virtual Color color
        {
            get => _color;
            set => _color = value;
        }

        public bool raycastTarget { get; set; } = true;

        /// <summary>
        /// Unset, this stays null here, where the engine's getter falls back to a default material.
        /// </summary>
        public virtual Material material { get; set; }

        public RectTransform rectTransform => transform as RectTransform;

        public virtual void SetAllDirty()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        [SerializeField] private Sprite _sprite;
        [SerializeField] private Type _type;
        [SerializeField] private float _fillAmount = 1f;
        [SerializeField] private bool _preserveAspect;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        public Type type
        {
            get => _type;
            set => _type = value;
        }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Math.Clamp(value, 0f, 1f);
        }

        public bool preserveAspect
        {
            get => _preserveAspect;
            set => _preserveAspect = value;
        }

        // The native size is the pixel size of the sprite's texture.
        public void SetNativeSize()
        {
            // The engine takes the sprite's own rect over its pixels per unit and sets the anchors
            // together; here a sprite cut from a larger texture gets the whole texture's size.
            if (_sprite != null && _sprite.texture != null && rectTransform != null)
            {
                rectTransform.sizeDelta = new Vector2(_sprite.texture.width, _sprite.texture.height);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture _texture;

        public Texture texture
        {
            get => _texture;
            set => _texture = value;
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string _text = string.Empty;

        public virtual string text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }
    }
}
