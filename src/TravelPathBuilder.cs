/*
 * Computes a travel route between two space objects as an array of points and bends it around
 * planets in the way. A straight line is sampled first. Points that fall inside a nearby object's
 * max orbit radius are pushed out to that radius, and their indexes are recorded. Runs of
 * consecutive recorded indexes are grouped per planet, and each group's outermost points become
 * anchors. The stretches between anchors are flattened onto straight lines, and free points are
 * averaged with their neighbours many times. Construct the builder, call BuildPath, then sample
 * with GetPositionByNormalizedTime.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// One run of consecutive displaced point indexes, plus the two anchor indexes chosen from it
    /// that bound the stretch held in place during smoothing.
    /// </summary>
    public struct ObstaclePlanetInfo
    {
        public List<int> Indexes;
        public int LeftNormalIndex;
        public int RightNormalIndex;

        public ObstaclePlanetInfo(List<int> indexes)
        {
            // Copied because the caller clears and reuses the list it passes in.
            Indexes = new List<int>(indexes);
            LeftNormalIndex = 0;
            RightNormalIndex = 0;
        }

        public bool Contain(int index)
        {
            // Exclusive at both ends: with anchors 5 and 9, only 6, 7 and 8 count, so the anchors
            // themselves are still relaxed.
            return index > LeftNormalIndex && index < RightNormalIndex;
        }
    }

    public class TravelPathBuilder
    {
        private const float DISTANCE_BETWEEN_POINTS = 2f;
        private const string SUN_NAME = "sun";

        /// <summary>
        /// Indexes of points displaced by an obstacle, appended by GetPointNewPosition.
        /// </summary>
        private List<int> _obstacleIndexes = new List<int>();
        /// <summary>
        /// Scratch list reused while grouping indexes into runs.
        /// </summary>
        private List<int> _separateIndexesForCache = new List<int>();
        /// <summary>
        /// One entry per run of consecutive displaced indexes, rebuilt on each BuildPath.
        /// </summary>
        private List<ObstaclePlanetInfo> _obstaclePlanetInfos = new List<ObstaclePlanetInfo>();

        /// <summary>
        /// Straight-line samples from start to end; anchor selection measures directions against
        /// this line.
        /// </summary>
        private Vector3[] _linearTravelPoints;

        /// <summary>
        /// The path that is sampled. It starts as the linear points with obstacle points displaced,
        /// and is then smoothed in place.
        /// </summary>
        private Vector3[] _obstacleTravelPoints;

        private int _pointsCount;
        private string _startPointId;
        private string _endPointId;
        private float _stepMagnitude;

        public TravelPathBuilder(TravelMetadata travelMetadata, SpaceObjects spaceObjects)
        {
            var current = spaceObjects.Get(travelMetadata.CurrentSpaceObject);
            var target = spaceObjects.Get(travelMetadata.TargetSpaceObject);

            var distance = (current.transform.localPosition - target.transform.localPosition).magnitude;
            // Truncated: a distance of 9 gives 4 points. At least 2 points are kept so the start
            // and end both exist.
            _pointsCount = Mathf.Max(2, (int)(distance / DISTANCE_BETWEEN_POINTS));

            _startPointId = travelMetadata.CurrentSpaceObject;
            _endPointId = travelMetadata.TargetSpaceObject;

            // Both arrays have the same length, so an index names the same point in each.
            _linearTravelPoints = new Vector3[_pointsCount];
            _obstacleTravelPoints = new Vector3[_pointsCount];
        }

        /// <summary>
        /// Must run before GetPositionByNormalizedTime. Calling it again rebuilds from scratch
        /// because the obstacle lists are cleared.
        /// </summary>
        public void BuildPath(Vector3 startPosition, Vector3 endPosition)
        {
            BuildLinearPath(startPosition, endPosition, _pointsCount);
            BuildObstaclePath();
        }

        public Vector3 GetPositionByNormalizedTime(float normalizedTime)
        {
            // Total length is recomputed on every call, so each sample makes up to two passes over
            // the points.
            var length = 0f;
            for (int i = 0; i < _obstacleTravelPoints.Length - 1; i++)
            {
                var dot = _obstacleTravelPoints[i] - _obstacleTravelPoints[i + 1];
                var distance = dot.magnitude;
                length += distance;
            }

            var distanceFromStartPoint = _obstacleTravelPoints[0];
            // Example: with segments of length 2, 2 and 2 and normalizedTime 0.5, distanceToTravel
            // is 3. The first segment ends at 2 and the second at 4, which is over 3, so the
            // result lies 1 unit past point 1 toward point 2.
            var distanceToTravel = length * normalizedTime;
            var traveledDistance = 0f;

            for (int i = 0; i < _obstacleTravelPoints.Length - 1; i++)
            {
                var currentPosDot = _obstacleTravelPoints[i + 1] - _obstacleTravelPoints[i];
                var currentPointMagnitude = currentPosDot.magnitude;
                var localTraveledDistance = traveledDistance;
                traveledDistance += currentPointMagnitude;

                if (traveledDistance > distanceToTravel)
                {
                    var distanceToMove = distanceToTravel - localTraveledDistance;
                    distanceFromStartPoint = currentPosDot.normalized * distanceToMove;
                    
                    return _obstacleTravelPoints[i] + distanceFromStartPoint;
                }
            }

            // Reached only when the target distance is not passed, such as normalizedTime 1 or
            // above; this returns the last point.
            return _obstacleTravelPoints[_obstacleTravelPoints.Length - 1];
        }

        private void BuildLinearPath(Vector3 startPosition, Vector3 endPosition, int pointsCount)
        {
            var distanceDot = endPosition - startPosition;
            var distanceTotal = distanceDot.magnitude;
            // With 4 points over a length of 8, the step is 2, so the interior points sit at 2 and
            // 4 and the last point is the end at 8.
            _stepMagnitude = distanceTotal / pointsCount;

            var normalizedDistanceDot = distanceDot.normalized;

            _linearTravelPoints[0] = startPosition;
            _linearTravelPoints[pointsCount - 1] = endPosition;
            _obstacleTravelPoints[0] = startPosition;
            _obstacleTravelPoints[pointsCount - 1] = endPosition;

            for (int i = 1; i < pointsCount - 1; i++)
            {
                _linearTravelPoints[i] = startPosition + normalizedDistanceDot * i * _stepMagnitude;
            }
        }

        #region smooth obstacle path

        private void BuildObstaclePath()
        {
            // Cleared so a repeated build does not mix in obstacles from the previous one.
            _obstacleIndexes.Clear();
            _obstaclePlanetInfos.Clear();

            for (var i = 0; i < _linearTravelPoints.Length; i++)
            {
                var point = _linearTravelPoints[i];
                // Also records i in _obstacleIndexes when the point was pushed out of an obstacle.
                var newPosition = GetPointNewPosition(point, i);

                _obstacleTravelPoints[i] = newPosition;
            }

            SmoothObstaclePath();
        }

        private void SmoothObstaclePath()
        {
            // Order matters: grouping feeds anchor selection, and the anchors decide which
            // stretches are flattened and which points stay fixed during averaging.
            SeparateObstacleIndexesBetweenToPlanets();

            CalculatePlanetsInfosNormals();
            SmoothObstaclePathToNormals();

            // 100 averaging passes. Each pass updates points in place from left to right, so a
            // point already sees its left neighbour's new value.
            for (var i = 0; i < 100; i++)
            {
                LerpFullPath();
            }
        }

        private void LerpFullPath()
        {
            for (int i = 1; i < _obstacleTravelPoints.Length - 1; i++)
            {
                var leftIndex = i - 1;
                var rightIndex = i + 1;

                // Points strictly between a group's anchors stay on the planet's circle; all
                // others, including the anchors, are relaxed.
                var containsInPlanetInfo = ContainsInPlanetInfo(i);
                if (!containsInPlanetInfo)
                {
                    // Example: neighbours at x 0 and 4 move the point to x 2.
                    var newPosition = Vector3.Lerp(_obstacleTravelPoints[leftIndex], _obstacleTravelPoints[rightIndex], .5f);
                    _obstacleTravelPoints[i] = newPosition;
                }
            }
        }

        private bool ContainsInPlanetInfo(int index)
        {
            for (int i = 0; i < _obstaclePlanetInfos.Count; i++)
            {
                if (_obstaclePlanetInfos[i].Contain(index))
                {
                    return true;
                }
            }

            return false;
        }

        private void CalculatePlanetsInfosNormals()
        {
            if (_obstaclePlanetInfos.Count == 0)
            {
                return;
            }

            for (int i = 0; i < _obstaclePlanetInfos.Count; i++)
            {
                var obstaclePlanetInfo = _obstaclePlanetInfos[i];
                // The struct is copied out, edited by ref and written back, because a List element
                // of struct type cannot be changed in place.
                CalculateLeftNormal(ref obstaclePlanetInfo);
                CalculateRightNormal(ref obstaclePlanetInfo);
                _obstaclePlanetInfos[i] = obstaclePlanetInfo;
            }
        }

        private void SmoothObstaclePathToNormals()
        {
            if (_obstaclePlanetInfos.Count == 0)
            {
                return;
            }

            // The forward walk flattens each gap from the previous group's right anchor to the
            // next group's left anchor. The backward walk does the same from the end, so the
            // stretch after the last group is covered.
            var smoothStartIndex = 0;
            var smoothEndIndex = _obstacleTravelPoints.Length - 1;

            for (int i = 0; i < _obstaclePlanetInfos.Count; i++)
            {
                SmoothToSinglePlanetFromStart(ref smoothStartIndex, _obstaclePlanetInfos[i]);
            }

            for (int i = _obstaclePlanetInfos.Count - 1; i >= 0; i--)
            {
                SmoothToSinglePlanetFromEnd(ref smoothEndIndex, _obstaclePlanetInfos[i]);
            }
        }

        private void SmoothToSinglePlanetFromStart(ref int startIndex, ObstaclePlanetInfo obstaclePlanetInfo)
        {
            // Points strictly between startIndex and the left anchor are projected onto the line
            // joining them, making the approach to the planet straight.
            var smoothEndIndex = obstaclePlanetInfo.LeftNormalIndex;
            var linearStartPosition = _obstacleTravelPoints[startIndex];
            var distance = _obstacleTravelPoints[smoothEndIndex] - linearStartPosition;

            for (int i = startIndex + 1; i < smoothEndIndex; i++)
            {
                var projectedDistance = Vector3.Project(_obstacleTravelPoints[i] - linearStartPosition, distance);
                _obstacleTravelPoints[i] = linearStartPosition + projectedDistance;
            }

            // The next forward gap begins at this group's right anchor.
            startIndex = obstaclePlanetInfo.RightNormalIndex;
        }

        private void SmoothToSinglePlanetFromEnd(ref int startIndex, ObstaclePlanetInfo obstaclePlanetInfo)
        {
            var smoothEndIndex = obstaclePlanetInfo.RightNormalIndex;
            var linearStartPosition = _obstacleTravelPoints[startIndex];
            var distance = _obstacleTravelPoints[smoothEndIndex] - linearStartPosition;

            // The anchor index itself is included, but projecting it onto the line that ends at it
            // leaves it unchanged.
            for (int i = startIndex - 1; i >= smoothEndIndex; i--)
            {
                var projectedDistance = Vector3.Project(_obstacleTravelPoints[i] - linearStartPosition, distance);
                _obstacleTravelPoints[i] = linearStartPosition + projectedDistance;
            }

            // The next backward gap ends at this group's left anchor.
            startIndex = obstaclePlanetInfo.LeftNormalIndex;
        }

        /// <summary>
        /// Picks the group point whose direction from the path start makes the widest angle with
        /// the start-to-end line, which is the smallest dot product. An equal dot keeps the earlier
        /// index, and if no dot falls below 1 the first index stays.
        /// </summary>
        private void CalculateLeftNormal(ref ObstaclePlanetInfo obstaclePlanetInfo)
        {
            var linearStartPosition = _linearTravelPoints[0];
            var linearEndPosition = _linearTravelPoints[_linearTravelPoints.Length - 1];

            var normalDot = 1f;
            var normalIndex = obstaclePlanetInfo.Indexes[0];

            for (int i = 0; i < obstaclePlanetInfo.Indexes.Count; i++)
            {
                var index = _obstacleTravelPoints[obstaclePlanetInfo.Indexes[i]] - linearStartPosition;
                var dot = linearEndPosition - linearStartPosition;

                var newNormalDot = Vector3.Dot(index.normalized, dot.normalized);
                if (newNormalDot < normalDot)
                {
                    normalDot = newNormalDot;
                    normalIndex = obstaclePlanetInfo.Indexes[i];
                }
            }

            obstaclePlanetInfo.LeftNormalIndex = normalIndex;
        }

        private void CalculateRightNormal(ref ObstaclePlanetInfo obstaclePlanetInfo)
        {
            // Same choice as the left anchor, but measured from the path end toward the start. The
            // group is scanned backward, so an equal dot keeps the later index.
            var linearStartPosition = _linearTravelPoints[_linearTravelPoints.Length - 1];
            var linearEndPosition = _linearTravelPoints[0];

            var normalDot = 1f;
            var normalIndex = obstaclePlanetInfo.Indexes[obstaclePlanetInfo.Indexes.Count - 1];

            for (int i = obstaclePlanetInfo.Indexes.Count - 1; i >= 0; i--)
            {
                var index = _obstacleTravelPoints[obstaclePlanetInfo.Indexes[i]] - linearStartPosition;
                var dot = linearEndPosition - linearStartPosition;

                var newNormalDot = Vector3.Dot(index.normalized, dot.normalized);
                if (newNormalDot < normalDot)
                {
                    normalDot = newNormalDot;
                    normalIndex = obstaclePlanetInfo.Indexes[i];
                }
            }

            obstaclePlanetInfo.RightNormalIndex = normalIndex;
        }

        /// <summary>
        /// Sorts the recorded indexes and splits them into runs of consecutive values, each run
        /// treated as one planet's obstacle. For example, 3, 4, 5, 9, 10 becomes [3,4,5] and
        /// [9,10].
        /// </summary>
        private void SeparateObstacleIndexesBetweenToPlanets()
        {
            _obstacleIndexes = _obstacleIndexes.OrderBy(index => index).ToList();
            _separateIndexesForCache.Clear();

            for (int i = 0; i < _obstacleIndexes.Count; i++)
            {
                var obstacleIndex = _obstacleIndexes[i];

                if (_separateIndexesForCache.Count == 0)
                {
                    _separateIndexesForCache.Add(obstacleIndex);
                }
                else if (_separateIndexesForCache[_separateIndexesForCache.Count - 1] + 1 == obstacleIndex)
                {
                    _separateIndexesForCache.Add(obstacleIndex);
                }
                else
                {
                    var planetInfo = new ObstaclePlanetInfo(_separateIndexesForCache);
                    _separateIndexesForCache.Clear();
                    _obstaclePlanetInfos.Add(planetInfo);
                    _separateIndexesForCache.Add(obstacleIndex);
                }
            }

            // Flushes the final run, which the loop never closes on its own.
            if (_separateIndexesForCache.Count > 0)
            {
                var planetInfo = new ObstaclePlanetInfo(_separateIndexesForCache);
                _separateIndexesForCache.Clear();
                _obstaclePlanetInfos.Add(planetInfo);
            }
        }

        #endregion

        private Vector3 GetPointNewPosition(Vector3 pointOnLinearPath, int index)
        {
            // Only groups holding the start, the end or the object with ID sun are checked. Inside
            // them, the start and end objects are skipped so the path can reach them.
            var spacemapContainer = SingletonMonoBehaviour<SpacemapContainer>.Instance;
            foreach (var spaceObjectGroup in spacemapContainer.SpaceObjectGroups)
            {
                if (!spaceObjectGroup.ContainsSpaceObjectById(_startPointId) &&
                    !spaceObjectGroup.ContainsSpaceObjectById(_endPointId) &&
                    !spaceObjectGroup.ContainsSpaceObjectById(SUN_NAME))
                {
                    continue;
                }

                foreach (var spaceObject in spaceObjectGroup.SpaceObjects)
                {
                    if (spaceObject.ID == _startPointId || spaceObject.ID == _endPointId)
                    {
                        continue;
                    }

                    var planetPosition = spaceObject.transform.localPosition;
                    var dot = pointOnLinearPath - planetPosition;
                    // The largest orbit radius serves as the object's keep-out circle.
                    var planetRadius = spaceObject.OrbitRing.GetMaxOrbitRadius();
                    if (dot.magnitude > planetRadius)
                    {
                        continue;
                    }

                    var normalizedDot = dot.normalized;
                    // Pushed radially out to the circle: a point 1 unit from an object with radius
                    // 3 moves to 3 units along the same direction.
                    var newPosition = planetPosition + normalizedDot * planetRadius;

                    _obstacleIndexes.Add(index);
                    // The first object hit decides the position; later objects are not checked for
                    // this point.
                    return newPosition;
                }
            }

            return pointOnLinearPath;
        }
    }
}
