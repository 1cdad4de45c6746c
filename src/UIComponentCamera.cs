/*
 * Treats a RectTransform as a 2D camera. Zoom is its uniform local scale, and position is the
 * negated anchored position divided by that zoom.
 */
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Based on component <see cref="UnityEngine.RectTransform"/> 
    /// which represents how much this component is zoomed.
    /// </summary>
    public class UIComponentCamera : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _rectTransform;

        public Vector2 CurrentPosition
        {
            get => -1 * _rectTransform.anchoredPosition / CurrentZoom;
            set => _rectTransform.anchoredPosition = -1 * value * CurrentZoom;
        }

        public float CurrentZoom
        {
            get => _rectTransform.localScale.x;
            set
            {
                var currentZoom = CurrentZoom;
                _rectTransform.localScale = new Vector3(value, value, value);
                // The anchored position is rescaled by new zoom over old zoom, which keeps
                // CurrentPosition fixed. For example, going from zoom 2 to 4 moves an anchored x
                // of -200 to -400, and the position stays at 100.
                _rectTransform.anchoredPosition = _rectTransform.anchoredPosition / currentZoom * CurrentZoom;
            }
        }
    }
}
