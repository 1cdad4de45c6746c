/*
 * Samples an axis-aligned ellipse into _ellipseSegments points evenly spaced by angle. It stores
 * the perimeter of the resulting closed polygon and raises EllipseCalculated. Evaluate maps a
 * normalized value to a point by arc length along that polygon, walking it in descending index
 * order. Points are recalculated on Start when _calculateOnStart is set, on every inspector
 * change, and on each gizmo draw when the debug line is on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class UIEllipseGenerator : MonoBehaviour
    {
        [Header("Ellipse Settings")]
        [SerializeField][Min(0)]
        private float _xScale;

        [SerializeField][Min(0)]
        private float _yScale;

        [SerializeField][Min(0)]
        private int _ellipseSegments;

        [Header("Debug Settings")]
        [SerializeField]
        private bool _showEllipseDebugLine;

        [Header("Other Settings")]
        [SerializeField]
        private bool _calculateOnStart = true;

        private Vector2[] _ellipsePoints;
        private float _ellipseLength;

        // Invoked when _ellipsePoints calculated
        public event Action<UIEllipseGenerator> EllipseCalculated;
        
        public float XScale
        {
            get => _xScale;
            set
            {
                // A negative value is logged and replaced by zero rather than by its absolute
                // value; the YScale and EllipseSegments setters behave the same way.
                if (value < 0)
                {
                    Debug.LogError("XScale can't be less than zero!");
                    _xScale = 0;
                    return;
                }

                _xScale = value;
            }
        }

        public float YScale
        {
            get => _yScale;
            set
            {
                if (value < 0)
                {
                    Debug.LogError("YScale can't be less than zero!");
                    _yScale = 0;
                    return;
                }

                _yScale = value;
            }
        }

        public int EllipseSegments
        {
            get => _ellipseSegments;
            set
            {
                if (value < 0)
                {
                    Debug.LogError("EllipseSegments can't be less than zero!");
                    _ellipseSegments = 0;
                    return;
                }

                _ellipseSegments = value;
            }
        }

        public IReadOnlyList<Vector2> EllipsePoints => _ellipsePoints;

        public void CalculateEllipse()
        {
            _ellipsePoints = new Vector2[_ellipseSegments];

            for (var i = 0; i < _ellipseSegments; i++)
            {
                // The angle runs from 0 up to just below 360 degrees. With 4 segments the points
                // are (x,0), (0,y), (-x,0) and (0,-y).
                var angle = ((float)i / _ellipseSegments) * 360 * Mathf.Deg2Rad;

                var x = Mathf.Cos(angle) * _xScale;
                var y = Mathf.Sin(angle) * _yScale;

                _ellipsePoints[i] = new Vector2(x, y);
            }

            // The perimeter includes the closing edge from the last point back to the first. For a
            // unit circle with 4 segments, each edge is √2 and the total is about 5.657.
            _ellipseLength = 0;
            for (var i = 0; i < _ellipsePoints.Length - 1; i++)
            {
                _ellipseLength += Vector2.Distance(_ellipsePoints[i], _ellipsePoints[i + 1]);
            }

            if (_ellipsePoints.Length > 0)
                _ellipseLength += Vector2.Distance(_ellipsePoints[_ellipsePoints.Length - 1], _ellipsePoints[0]);

            EllipseCalculated?.Invoke(this);
        }

        public Vector2 Evaluate(float normT)
        {
            // Points are calculated on demand if Evaluate runs before Start.
            if (_ellipsePoints == null)
            {
                CalculateEllipse();
            }

            // A value in (1, 2] wraps once, so 1.25 becomes 0.25.
            if (normT > 1)
            {
                normT--;
            }

            // Inverting t reverses the direction of travel. In the 4-point example, t = 0 lands on
            // point 0 and t = 0.25 lands on point 3 at (0,-y).
            normT = 1 - normT;

            var realPos = _ellipseLength * normT;
            var pos = 0f;
            var ellipseOffset = Vector2.zero;

            for (var i = 0; i < _ellipsePoints.Length - 1; i++)
            {
                var length = Vector2.Distance(_ellipsePoints[i], _ellipsePoints[i + 1]);

                // Segment lengths are accumulated until the target distance falls inside a
                // segment, and the point is then interpolated within that segment.
                if (realPos <= pos + length)
                {
                    var segT = (realPos - pos) / length;

                    return ellipseOffset + Vector2.Lerp(_ellipsePoints[i], _ellipsePoints[i + 1], segT);
                }

                pos += length;
            }

            // A distance past every inner segment falls on the closing edge back to point 0.
            var lastLength = Vector2.Distance(_ellipsePoints[_ellipsePoints.Length - 1], _ellipsePoints[0]);
            var lastT = (realPos - pos) / lastLength;

            return ellipseOffset + Vector2.Lerp(_ellipsePoints[_ellipsePoints.Length - 1], _ellipsePoints[0], lastT);
        }

        private void Start()
        {
            if (_calculateOnStart)
                CalculateEllipse();
        }

        private void OnValidate()
        {
            CalculateEllipse();
        }

        private void OnDrawGizmos()
        {
            if(!_showEllipseDebugLine)
                return;

            // The points are recalculated on every gizmo draw, and the line is drawn around the
            // transform's world position.
            CalculateEllipse();

            var pos = transform.position;
            for (var i = 0; i < _ellipsePoints.Length - 1; i++)
            {
                Gizmos.DrawLine(pos + (Vector3)_ellipsePoints[i], pos + (Vector3)_ellipsePoints[i + 1]);
            }

            // last line
            Gizmos.DrawLine(pos + (Vector3)_ellipsePoints[_ellipsePoints.Length - 1], pos + (Vector3)_ellipsePoints[0]);
        }
    }
}
