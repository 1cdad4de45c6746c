/*
 * Grid layout that lets its ContentSizeFitter grow the content past the viewport only when the
 * children need the room. Awake records the rect's width and height once as the viewport size.
 * Every Update compares the grid's total preferred width and height to those values. On each axis
 * it then either frees the fitter and zeroes that axis of sizeDelta, or switches the fitter to
 * preferred size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [RequireComponent(typeof(ContentSizeFitter))]
    public class ResizableGridLayoutGroup : GridLayoutGroup
    {
        private ContentSizeFitter _contentSizeFitter;
        private float _viewportWidth;
        private float _viewportHeight;

        protected override void Awake()
        {
            base.Awake();
            _contentSizeFitter = GetComponent<ContentSizeFitter>();
            var rectTransform = base.rectTransform.rect;
            _viewportWidth = rectTransform.width;
            _viewportHeight = rectTransform.height;
        }

        protected void Update()
        {
            RefreshContentSize();
        }

        private void RefreshContentSize()
        {
            // Axis 0 is horizontal and axis 1 vertical. For example, a preferred width of 300
            // against a recorded 400 fits, so the width delta is set to 0.
            if (GetTotalPreferredSize(0) <= _viewportWidth)
            {
                _contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                // For UI to scroll properly it needs to have size reduced to 0 (required for this class?) 
                rectTransform.sizeDelta = new Vector2(0, rectTransform.sizeDelta.y);
            }
            else
            {
                _contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            if (GetTotalPreferredSize(1) <= _viewportHeight)
            {
                _contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                // For UI to scroll properly it needs to have size reduced to 0 (required for this class?) 
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 0);
            }
            else
            {
                _contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
        }
    }
}
