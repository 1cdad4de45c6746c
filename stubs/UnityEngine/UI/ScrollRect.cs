// Stands in for the engine's UnityEngine.UI.ScrollRect: it holds its content, viewport, bars and scroll position and raises onValueChanged; nothing moves on screen.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's ScrollRect, this stub handles no scroll-wheel or drag events, so
    /// scrollSensitivity and the bars are only stored.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform _content;
        [SerializeField] private RectTransform _viewport;
        [SerializeField] private Scrollbar _horizontalScrollbar;
        [SerializeField] private Scrollbar _verticalScrollbar;
        [SerializeField] private float _scrollSensitivity = 1f;
        [SerializeField] private ScrollRectEvent _onValueChanged = new ScrollRectEvent();
        private Vector2 _normalizedPosition;

        public RectTransform content
        {
            get => _content;
            set => _content = value;
        }

        public RectTransform viewport
        {
            get => _viewport;
            set => _viewport = value;
        }

        public Scrollbar horizontalScrollbar
        {
            get => _horizontalScrollbar;
            set => _horizontalScrollbar = value;
        }

        public Scrollbar verticalScrollbar
        {
            get => _verticalScrollbar;
            set => _verticalScrollbar = value;
        }

        public float scrollSensitivity
        {
            get => _scrollSensitivity;
            set => _scrollSensitivity = value;
        }

        public ScrollRectEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public Vector2 normalizedPosition
        {
            get => _normalizedPosition;
            set
            {
                Vector2 clamped = new Vector2(Math.Clamp(value.x, 0f, 1f), Math.Clamp(value.y, 0f, 1f));
                if (clamped == _normalizedPosition)
                {
                    return;
                }
                _normalizedPosition = clamped;
                // The event fires at once from this stub's setter, while Unity raises
                // onValueChanged from its late update after the content has moved.
                _onValueChanged.Invoke(clamped);
            }
        }

        public float verticalNormalizedPosition
        {
            get => _normalizedPosition.y;
            set => normalizedPosition = new Vector2(_normalizedPosition.x, value);
        }
    }
}
