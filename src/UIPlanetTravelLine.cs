/*
 * Draws a two-point line between two planets' anchored positions. Each end is pulled toward the
 * other by _padding, and both are shifted by the renderer's offset. Drawing a planet to itself
 * clears the line.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace MELLAFEN
{
    public class UIPlanetTravelLine : MonoBehaviour
    {
        [SerializeField]
        private UILineRenderer _lineRenderer;

        [SerializeField]
        private float _padding;

        public Vector2 APlanetPoint { get; private set; }
        public Vector2 BPlanetPoint { get; private set; }

        public void Draw(RectTransform aPlanet, RectTransform bPlanet)
        {
            // This clears the points without calling SetAllDirty, and APlanetPoint and
            // BPlanetPoint keep their previous values.
            if (aPlanet == bPlanet)
            {
                _lineRenderer.Points = new Vector2[0];
                return;
            }

            Vector2 offset = _lineRenderer.Offset;
            var aPointDirection = (aPlanet.anchoredPosition - bPlanet.anchoredPosition).normalized;
            var bPointDirection = (bPlanet.anchoredPosition - aPlanet.anchoredPosition).normalized;

            // For example, with A at (0,0), B at (100,0), padding 10 and zero offset, A's
            // direction is (-1,0), so A's end is at (10,0) and B's end is at (90,0).
            APlanetPoint = aPlanet.anchoredPosition - offset - aPointDirection * _padding;
            BPlanetPoint = bPlanet.anchoredPosition - offset - bPointDirection * _padding;
            
            _lineRenderer.Points = new[]
            {
                APlanetPoint,
                BPlanetPoint
            };

            _lineRenderer.SetAllDirty();
        }

        /// <summary>
        /// Clears the drawn line but leaves APlanetPoint and BPlanetPoint unchanged.
        /// </summary>
        public void Reset()
        {
            _lineRenderer.Points = new Vector2[0];
            _lineRenderer.SetAllDirty();
        }
    }
}
