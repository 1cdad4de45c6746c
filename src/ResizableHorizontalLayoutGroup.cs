/*
 * Horizontal-only form of the same rule, using the width recorded in Awake as the limit. Each
 * Update, or an outside call to RefreshContentSize, switches the fitter between unconstrained with
 * a zero width delta and preferred size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [RequireComponent(typeof(ContentSizeFitter))]
    public class ResizableHorizontalLayoutGroup : HorizontalLayoutGroup
    {
        private ContentSizeFitter _contentSizeFitter;
        private float _viewportWidth;

        protected override void Awake()
        {
            base.Awake();
            _contentSizeFitter = GetComponent<ContentSizeFitter>();
            _viewportWidth = rectTransform.rect.width;
        }

        protected void Update()
        {
            RefreshContentSize();
        }

        /// <summary>
        /// Public, so callers can run the check outside Update.
        /// </summary>
        public void RefreshContentSize()
        {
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
        }
    }
}
