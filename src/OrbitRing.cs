/*
 * Moves a set of OrbitUser objects around the ellipse from the EllipseGenerator on the same
 * GameObject. ProcessUpdate advances each user's normalized progress by its speed, wraps it into
 * [0,1) and places the user, either smoothly or directly, unless the user has turned position
 * updates off. ForceUpdate places every user at its current progress without advancing time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [RequireComponent(typeof(EllipseGenerator))]
    public class OrbitRing : MonoBehaviour
    {
        [SerializeField] private List<OrbitUser> _orbitalUsers;
        [SerializeField] private int _priority;
        private EllipseGenerator _ellipse;

        public int Priority => _priority;
        public float OrbitLengthInMeters => _ellipse.EllipseLength;
        /// <summary>
        /// Fetches the component lazily, so it also works before Awake. Evaluate,
        /// GetNearestTtoPoint, GetMaxOrbitRadius and the two update methods read _ellipse directly
        /// and need Awake to have run.
        /// </summary>
        public EllipseGenerator EllipseGenerator => _ellipse == null ? _ellipse = GetComponent<EllipseGenerator>() : _ellipse;
        public float GetMaxOrbitRadius() => _ellipse.GetMaxEllipseRadius();

        private void Awake()
        {
            _ellipse = GetComponent<EllipseGenerator>();
        }
        
        public Vector3 Evaluate(float t)
        {
            return _ellipse.Evaluate(t);
        }

        public double GetNearestTtoPoint(Vector3 point)
        {
            return _ellipse.GetNearestTtoPoint(point);
        }

        public void AddOrbitUser(OrbitUser user)
        {
            _orbitalUsers.Add(user);
        }

        public void RemoveOrbitUser(OrbitUser user)
        {
            _orbitalUsers.Remove(user);
        }
        
        public void ProcessUpdate(double deltaTimeInSecs)
        {
            foreach (var user in _orbitalUsers)
            {
                // Example: progress 0.9, speed 0.05 per second and a delta of 4 s give 1.1, which
                // the modulo turns into 0.1.
                user.Progress += deltaTimeInSecs * user.NormalizedSpeedPerSec;
                user.Progress %= 1d;
                if (user.UpdatePosition)
                {
                    var pos = _ellipse.Evaluate((float)user.Progress);
                    if (user.SmoothUpdate)
                    {
                        user.SetPositionSmooth(pos);
                    }
                    else
                    {
                        user.transform.localPosition = pos;
                    }
                }
            }
        }

        /// <summary>
        /// Writes local position, as ProcessUpdate does, from the same
        /// evaluated point.
        /// </summary>
        public void ForceUpdate()
        {
            // Ignores both UpdatePosition and SmoothUpdate and writes localPosition for every
            // user.
            foreach (var user in _orbitalUsers)
            {
                user.transform.localPosition = _ellipse.Evaluate((float)user.Progress);
            }
        }
    }
}
