/*
 * Vertical layout that forces one immediate layout rebuild in the first LateUpdate after each
 * enable. It also offers a manual estimate of its content height.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [RequireComponent(typeof(ContentSizeFitter))]
    public class ResizableVerticalLayoutGroup : VerticalLayoutGroup
    {
        private bool _deferredLateUpdate;
        
        public float ManualCalculateContentSize()
        {
            var childCount = transform.childCount;
            // Spacing counts every child, active or not, while heights count only active ones.
            // Example: three children with one inactive, padding 5 and 5, spacing 4 and heights 20
            // and 30 give 10 + 8 + 50 = 68.
            var contentSize = padding.top + padding.bottom + spacing * (childCount - 1);
            for (int i = 0; i < childCount; i++)
            {
                var child = transform.GetChild(i) as RectTransform;
                if (child.gameObject.activeSelf)
                {
                    contentSize += child.sizeDelta.y;
                }
            }

            return contentSize;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Should check for backpack cells resizing for previous frame inventory
            // For some reason it doesn't check autosell items state on first frame
            _deferredLateUpdate = true;
        }

        protected void LateUpdate()
        {
            // The flag makes the rebuild run once per enable, not every frame.
            if (_deferredLateUpdate)
            {
                _deferredLateUpdate = false;
                LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
            }
        }
    }
}
