/*
 * Each frame, resizes its own RectTransform to the combined local bounds of the listed rects, and
 * can keep the current width or height instead. Resizing happens only when the bounds change,
 * except on enable, which always applies them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class ClickProtector : MonoBehaviour
    {
        [SerializeField] private List<RectTransform> _handleRects;
        [SerializeField] private bool _changeWidth = true;
        [SerializeField] private bool _changeHeight = true;
        
        private Bounds _bounds;

        private void OnEnable()
        {
            RefreshSize(true);
        }
        
        private void Update()
        {
            RefreshSize();
        }

        private void RefreshSize(bool force = false)
        {
            var newBounds = UnityHelper.CalculateRectTransformsLocalBounds(_handleRects);
            // The force flag on enable applies the size even if the bounds equal the cached value
            // from an earlier activation.
            if (newBounds != _bounds || force)
            {
                _bounds = newBounds;
                var rectTransform = transform as RectTransform;
                float width = newBounds.size.x;
                float height = newBounds.size.y;
                if (!_changeWidth)
                {
                    width = rectTransform.sizeDelta.x;
                }
                if (!_changeHeight)
                {
                    height = rectTransform.sizeDelta.y;
                }
                rectTransform.sizeDelta = new Vector2(width, height);                
            }
        }
    }

}
