/*
 * Samples a closed 3D ellipse into a fixed number of points and lets callers move along it by arc
 * length. CalculateEllipse builds the points at equal angle steps and sums the loop length,
 * including the closing segment. It runs in Awake, on every inspector change and before each gizmo
 * draw. Evaluate turns a 0-to-1 fraction of the loop length into a position. GetNearestTtoPoint
 * does the reverse, using the nearest sampled point. Both results are offset by GetPosition, which
 * subtracts the SpacemapContainer world root when the object has a parent.
 */
using UnityEngine;

namespace MELLAFEN
{
    [ExecuteInEditMode]
    public class EllipseGenerator : MonoBehaviour
    {
        /// <summary>
        /// Number of sampled points, which is also the number of loop segments. The inspector
        /// limits it to 3..200.
        /// </summary>
        [SerializeField, Range(3, 200)] private int _ellipseSegments = 30;
        [SerializeField] private Vector2 _xyScale = new Vector2(5f, 3f);
        /// <summary>
        /// Adds a z tilt: z = sin(angle)*x + cos(angle)*y, so (0,0) keeps the ellipse flat.
        /// </summary>
        [SerializeField] private Vector2 _zScale = new Vector2(1f, 1f);
        [SerializeField] private bool _showEllipseDebugLine = true;

        /// <summary>
        /// Cached total loop length, recomputed by every CalculateEllipse call.
        /// </summary>
        [SerializeField]
        private float _distanceSum;
        private Vector3[] _ellipsePoints;

        public float EllipseLength => _distanceSum;

        public Vector2 XYScale
        {
            get => _xyScale;
            set => _xyScale = value;
        }

        public Vector2 ZScale
        {
            get => _zScale;
            set => _zScale = value;
        }

        public void SetScales(Vector2 xyScale, Vector2 zScale)
        {
            _xyScale = xyScale;
            _zScale = zScale;
        }

        /// <summary>
        /// Only the x and y radii are compared; z tilt is ignored.
        /// </summary>
        public float GetMaxEllipseRadius()
        {
            var xRadius = _xyScale.x;
            var yRadius = _xyScale.y;
            return Mathf.Max(xRadius, yRadius);
        }
        
        /// <summary>
        /// Needs _ellipsePoints filled by Awake or OnValidate first. Example: 4 segments with radii
        /// (1,1) and no tilt give points (0,1), (1,0), (0,-1) and (-1,0), each about 1.414 apart,
        /// for a total of 5.657. normT=0.5 targets 2.828, which ends exactly on segment 1 with
        /// factor 1 and returns (0,-1).
        /// </summary>
        public Vector3 Evaluate(float normT)
        {
            // Only one whole turn is taken off, so input in (1,2] wraps back into (0,1].
            if (normT > 1f)
                normT -= 1f; // съедим остаток
            
            float targetDistance = _distanceSum * normT;
            float currentDistance = 0f;
            var pos = GetPosition();
            for (int i = 0; i < _ellipsePoints.Length - 1; i++)
            {
                float segmentLength = Vector3.Distance(_ellipsePoints[i], _ellipsePoints[i + 1]);
 
                if (targetDistance <= currentDistance + segmentLength)
                {
                    float lerpFactor = (targetDistance - currentDistance) / segmentLength;
                    return pos + Vector3.Lerp(_ellipsePoints[i], _ellipsePoints[i + 1], lerpFactor);
                }
 
                currentDistance += segmentLength;
            }
            
            // Targets past the last stored point fall on the closing segment back to point 0.
            var lastSegmentLength = Vector3.Distance(_ellipsePoints[_ellipsePoints.Length-1], _ellipsePoints[0]);
            var lastPointLerpFactor = (targetDistance - currentDistance) / lastSegmentLength;
            return pos + Vector3.Lerp(_ellipsePoints[_ellipsePoints.Length-1], _ellipsePoints[0], lastPointLerpFactor);
        }

        /// <summary>
        /// Searches linearly for the sampled point closest to the given position. Because the test
        /// uses &lt;=, ties go to the later index.
        /// </summary>
        public double GetNearestTtoPoint(Vector3 point)
        {
            float minDistance = float.MaxValue;
            var minDistIdx = 0;
            var pos = GetPosition();
            for (int i = 0; i < _ellipsePoints.Length; i++)
            {
                float distance = Vector3.Distance(pos+_ellipsePoints[i], point);
                if (distance <= minDistance)
                {
                    minDistIdx = i;
                    minDistance = distance;
                }
            }

            // The first point maps to 0 and the last to 1. Any other index maps to its arc length
            // from point 0 divided by the loop length.
            if (minDistIdx == 0)
                return 0.0;
            else if (minDistIdx == _ellipsePoints.Length - 1)
                return 1.0;
            
            float distanceToPoint = 0f;
            for (int i = 0; i < minDistIdx; i++)
            {
                float segmentLength = Vector3.Distance(_ellipsePoints[i], _ellipsePoints[i + 1]);
                distanceToPoint += segmentLength;
            }

            return distanceToPoint / _distanceSum;
        }
        
        void Awake()
        {
            CalculateEllipse();
        }

        private void CalculateEllipse()
        {
            // The array is reallocated only when the segment count changes.
            if (_ellipsePoints == null || _ellipsePoints.Length != _ellipseSegments)
                _ellipsePoints = new Vector3[_ellipseSegments];

            for (int i = 0; i < _ellipsePoints.Length; i++)
            {
                // Angle 0 gives x=0 and y=the full y radius, so point 0 and progress 0 sit at the
                // top of the ellipse.
                float angle = ((float) i / _ellipseSegments) * 360 * Mathf.Deg2Rad;
                float x = Mathf.Sin(angle) * _xyScale.x;
                float y = Mathf.Cos(angle) * _xyScale.y;
                float z = Mathf.Sin(angle) * _zScale.x + Mathf.Cos(angle) * _zScale.y;

                _ellipsePoints[i] = new Vector3(x, y, z);
            }

            _distanceSum = 0f;
            for (int i = 0; i < _ellipsePoints.Length - 1; i++)
            {
                _distanceSum += Vector3.Distance(_ellipsePoints[i], _ellipsePoints[i + 1]);
            }
            _distanceSum += Vector3.Distance(_ellipsePoints[_ellipsePoints.Length-1], _ellipsePoints[0]);
        }
        
        private void OnValidate()
        {
            CalculateEllipse();
        }
        
        private void OnDrawGizmos()
        {
            if (!_showEllipseDebugLine)
                return;
            
            // Recomputing here keeps the drawn line in step with scale edits made in edit mode.
            CalculateEllipse();
            var pos = transform.parent==null?transform.position - SingletonMonoBehaviour<SpacemapContainer>.Instance.WorldRoot.position : transform.position;
            for (int i = 0; i < _ellipsePoints.Length - 1; i++)
            {
                Gizmos.DrawLine(pos + _ellipsePoints[i], pos + _ellipsePoints[i + 1]);
            }
            Gizmos.DrawLine(pos + _ellipsePoints[_ellipsePoints.Length-1], pos + _ellipsePoints[0]);
        }

        private Vector3 GetPosition()
        {
            return transform.parent!=null?transform.position - SingletonMonoBehaviour<SpacemapContainer>.Instance.WorldRoot.position : transform.position;
        }
    }
}
