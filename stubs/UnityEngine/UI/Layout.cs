// Stands in for the engine's UnityEngine.UI layout: RectOffset, LayoutElement, the layout groups, ContentSizeFitter and LayoutRebuilder. Sizes are summed from the children; horizontal and vertical groups place their children in the frame's layout pass (EngineLoop), at their preferred sizes from the upper left.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}

namespace UnityEngine.UI
{
    // What a component asks of the layout: its preferred size on an axis (0 horizontal, 1 vertical), or below 0 for none.
    internal interface IPreferredSize
    {
        float GetPreferredSize(int axis);
    }

    internal static class LayoutSize
    {
        // The largest preferred size on the object, else its current size.
        public static float Of(Transform t, int axis)
        {
            float best = -1f;
            foreach (Component c in t.GetComponents<Component>())
            {
                if (c is IPreferredSize p && (!(c is Behaviour b) || b.enabled))
                {
                    best = Math.Max(best, p.GetPreferredSize(axis));
                }
            }
            if (best >= 0f)
            {
                return best;
            }
            RectTransform rect = t as RectTransform;
            return rect == null ? 0f : (axis == 0 ? rect.sizeDelta.x : rect.sizeDelta.y);
        }

        public static bool Counts(Transform child)
        {
            if (!child.gameObject.activeSelf)
            {
                return false;
            }
            LayoutElement element = child.GetComponent<LayoutElement>();
            return element == null || !element.ignoreLayout;
        }
    }

    /// <summary>
    /// Only ignoreLayout and the preferred sizes exist in this stub; Unity's LayoutElement also
    /// carries minimum and flexible sizes and a layout priority.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, IPreferredSize
    {
        [SerializeField] private bool _ignoreLayout;
        [SerializeField] private float _preferredWidth = -1f;
        [SerializeField] private float _preferredHeight = -1f;

        public bool ignoreLayout
        {
            get => _ignoreLayout;
            set => _ignoreLayout = value;
        }

        public float preferredWidth
        {
            get => _preferredWidth;
            set => _preferredWidth = value;
        }

        public float preferredHeight
        {
            get => _preferredHeight;
            set => _preferredHeight = value;
        }

        float IPreferredSize.GetPreferredSize(int axis)
        {
            return axis == 0 ? _preferredWidth : _preferredHeight;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, IPreferredSize
    {
        [SerializeField] private RectOffset _padding = new RectOffset();

        public RectOffset padding
        {
            get => _padding;
            set => _padding = value;
        }

        protected RectTransform rectTransform => transform as RectTransform;

        protected float GetTotalPreferredSize(int axis)
        {
            return CalculatePreferredSize(axis);
        }

        protected abstract float CalculatePreferredSize(int axis);

        float IPreferredSize.GetPreferredSize(int axis)
        {
            return CalculatePreferredSize(axis);
        }

        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float _spacing;

        public float spacing
        {
            get => _spacing;
            set => _spacing = value;
        }

        // Along the group's own axis the children and the spacing between them add up; across it the largest child counts.
        protected float Calculate(int axis, bool isVertical)
        {
            bool along = (axis == 1) == isVertical;
            float size = 0f;
            int count = 0;
            foreach (Transform child in transform)
            {
                if (!LayoutSize.Counts(child))
                {
                    continue;
                }
                float childSize = LayoutSize.Of(child, axis);
                size = along ? size + childSize : Math.Max(size, childSize);
                count++;
            }
            if (along && count > 1)
            {
                size += _spacing * (count - 1);
            }
            return size + (axis == 0 ? padding.horizontal : padding.vertical);
        }

        public override void SetLayoutHorizontal()
        {
            Place(0);
        }

        public override void SetLayoutVertical()
        {
            Place(1);
        }

        // On one axis: along the group's own axis the children follow one another from its upper left, inside the padding and with the spacing between them; across it each stands at the padding.
        private void Place(int axis)
        {
            bool along = (axis == 1) == (this is VerticalLayoutGroup);
            Rect rect = rectTransform.rect;
            float offset = axis == 0 ? padding.left : padding.top;
            foreach (Transform child in transform)
            {
                if (!LayoutSize.Counts(child) || !(child is RectTransform childRect))
                {
                    continue;
                }
                float size = LayoutSize.Of(child, axis);
                Vector3 position = childRect.localPosition;
                if (axis == 0)
                {
                    position.x = rect.xMin + offset + size * childRect.pivot.x;
                }
                else
                {
                    position.y = rect.yMax - offset - size * (1f - childRect.pivot.y);
                }
                childRect.localPosition = position;
                if (along)
                {
                    offset += size + _spacing;
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override float CalculatePreferredSize(int axis)
        {
            return Calculate(axis, false);
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override float CalculatePreferredSize(int axis)
        {
            return Calculate(axis, true);
        }
    }

    /// <summary>
    /// This grid places no cells: it keeps LayoutGroup's empty SetLayoutHorizontal and
    /// SetLayoutVertical, where Unity's GridLayoutGroup positions and sizes every cell.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] private Vector2 _cellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 _spacing;

        // Preferred width holds the cells in a near-square; the height holds as many rows as the current width needs.
        protected override float CalculatePreferredSize(int axis)
        {
            int count = 0;
            foreach (Transform child in transform)
            {
                if (LayoutSize.Counts(child))
                {
                    count++;
                }
            }
            if (axis == 0)
            {
                int columns = (int)Math.Ceiling(Math.Sqrt(count));
                return padding.horizontal + columns * (_cellSize.x + _spacing.x) - (columns > 0 ? _spacing.x : 0f);
            }
            float width = rectTransform != null ? rectTransform.rect.width : 0f;
            int perRow = Math.Max(1, (int)Math.Floor((width - padding.horizontal + _spacing.x + 0.001f) / (_cellSize.x + _spacing.x)));
            int rows = (count + perRow - 1) / perRow;
            return padding.vertical + rows * (_cellSize.y + _spacing.y) - (rows > 0 ? _spacing.y : 0f);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField] private FitMode _horizontalFit;
        [SerializeField] private FitMode _verticalFit;

        public FitMode horizontalFit
        {
            get => _horizontalFit;
            set => _horizontalFit = value;
        }

        public FitMode verticalFit
        {
            get => _verticalFit;
            set => _verticalFit = value;
        }

        public void SetLayoutHorizontal()
        {
            Fit(0, _horizontalFit);
        }

        public void SetLayoutVertical()
        {
            Fit(1, _verticalFit);
        }

        private void Fit(int axis, FitMode mode)
        {
            RectTransform rect = transform as RectTransform;
            // MinSize acts like Unconstrained in this stub and leaves the size alone, unlike
            // Unity, which sets the rectangle to its minimum size.
            if (mode != FitMode.PreferredSize || rect == null)
            {
                return;
            }
            float size = LayoutSize.Of(rect, axis);
            rect.sizeDelta = axis == 0 ? new Vector2(size, rect.sizeDelta.y) : new Vector2(rect.sizeDelta.x, size);
        }
    }

    public static class LayoutRebuilder
    {
        // Fitters resize from the deepest object up, so each parent sums its children's new sizes.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }
            // Only content size fitters run in this stub and no layout group under the root is
            // placed, unlike Unity, which rebuilds the groups under the root as well.
            ContentSizeFitter[] fitters = layoutRoot.GetComponentsInChildren<ContentSizeFitter>();
            for (int i = fitters.Length - 1; i >= 0; i--)
            {
                fitters[i].SetLayoutHorizontal();
                fitters[i].SetLayoutVertical();
            }
        }
    }
}
