using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Small helpers over transforms, UI rects, scroll views, curves, vectors and colours.
    /// </summary>
    public static class UnityHelper
    {
        /// <summary>
        /// World centre of a UI rect; a plain transform gives its position.
        /// </summary>
        public static Vector3 GetCenterPosition(this Transform transform)
        {
            return transform is RectTransform rectTransform
                ? rectTransform.TransformPoint(rectTransform.rect.center)
                : transform.position;
        }

        public static Vector3 GetRightCenterPosition(Transform transform)
        {
            return transform is RectTransform rectTransform
                ? rectTransform.TransformPoint(new Vector3(rectTransform.rect.xMax, rectTransform.rect.center.y, 0f))
                : transform.position;
        }

        /// <summary>
        /// Bounds, in the parent's space, that hold every listed rect placed at its local position.
        /// </summary>
        public static Bounds CalculateRectTransformsLocalBounds(List<RectTransform> rects)
        {
            var bounds = new Bounds();
            var first = true;
            foreach (var rectTransform in rects)
            {
                var position = rectTransform.localPosition;
                var rect = rectTransform.rect;
                var min = new Vector3(position.x + rect.xMin, position.y + rect.yMin, 0f);
                var max = new Vector3(position.x + rect.xMax, position.y + rect.yMax, 0f);
                if (first)
                {
                    bounds = new Bounds((min + max) / 2f, max - min);
                    first = false;
                }
                else
                {
                    bounds.Encapsulate(min);
                    bounds.Encapsulate(max);
                }
            }

            return bounds;
        }

        /// <summary>
        /// Time of the curve's last key.
        /// </summary>
        public static float GetDuration(AnimationCurve curve)
        {
            return curve.length == 0 ? 0f : curve[curve.length - 1].time;
        }

        /// <summary>
        /// True when transform lies under parent; child is then parent's direct child that holds it.
        /// </summary>
        public static bool IsSubChildOf(this Transform transform, Transform parent, out Transform child)
        {
            child = null;
            for (var current = transform; current != null; current = current.parent)
            {
                if (current.parent == parent)
                {
                    child = current;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scrolls vertically by the least amount that brings the whole target into the viewport.
        /// </summary>
        public static void RefreshScrollRectPositionY(ScrollRect scrollRect, RectTransform content, RectTransform target)
        {
            if (target == null)
            {
                return;
            }

            var viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
            var viewportHeight = viewport.rect.height;
            var overflow = content.rect.height - viewportHeight;
            if (overflow <= 0f)
            {
                return;
            }

            var center = content.InverseTransformPoint(target.TransformPoint(target.rect.center));
            var fromTop = content.rect.yMax - center.y;
            var halfHeight = target.rect.height / 2f;
            var viewTop = (1f - scrollRect.verticalNormalizedPosition) * overflow;
            if (fromTop - halfHeight < viewTop)
            {
                viewTop = fromTop - halfHeight;
            }
            else if (fromTop + halfHeight > viewTop + viewportHeight)
            {
                viewTop = fromTop + halfHeight - viewportHeight;
            }

            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(1f - viewTop / overflow);
        }

        /// <summary>
        /// The vector turned counter-clockwise by the angle in degrees.
        /// </summary>
        public static Vector2 Rotate(this Vector2 vector, float degrees)
        {
            var radians = degrees * Mathf.Deg2Rad;
            var sin = Mathf.Sin(radians);
            var cos = Mathf.Cos(radians);
            return new Vector2(vector.x * cos - vector.y * sin, vector.x * sin + vector.y * cos);
        }

        public static Color WithA(this Color color, float alpha)
        {
            return new Color(color.r, color.g, color.b, alpha);
        }

        public static void SetLayerRecursively(GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                SetLayerRecursively(child.gameObject, layer);
            }
        }
    }
}
