/*
 * Configures a body that moves along an orbit ring, switching between a regular view and a
 * bramfatura view and scaling between a full and an inactive size. Awake sets the starting orbit
 * position and records the ring's original ellipse scales. AsRegularView restores those scales
 * after AsBramfaturaView has replaced them. The lerp scale methods move the scale in one direction
 * only, so repeated calls during a transition never reverse it.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class SpaceObject : OrbitUser
    {
        /// <summary>
        /// SpaceObjects sets this from saved or configured availability and saves it back.
        /// </summary>
        public bool Available;

        [SerializeField] private string _id;

        [SerializeField] private OrbitRing _orbit;

        [SerializeField] private GameObject _bramfaturaView;

        [SerializeField] private GameObject _normalView;

        [SerializeField] private double _normalizedOrbitSpeed = 0.001;

        /// <summary>
        /// When set, this object's speed follows the target's speed times _relativeSpeedCoef
        /// instead of _normalizedOrbitSpeed.
        /// </summary>
        [SerializeField] private OrbitUser _relativeSpeedTarget;
        [SerializeField] private double _relativeSpeedCoef = 1;

        [SerializeField] private float _fullSizeScale = 10;
        [SerializeField] private float _inactiveSizeScale;

        [SerializeField] private float _sunScale = 1;
        [SerializeField] private float _blackHoleScale = 1;
        [SerializeField] private float _blackHoleMass = 1;

        [SerializeField] private double _startOrbitT;

        /// <summary>
        /// When true, the inactive and transition scale methods leave the scale unchanged.
        /// </summary>
        [SerializeField] private bool _isIgnoreScaleResize;

        [SerializeField] private Vector2 _bramShipOrbitXYScale;

        [SerializeField] private Vector2 _bramShipOrbitZScale;

        private Vector2 _origXYScale;

        private Vector2 _origZScale;


        public string ID => _id;
        public bool IsIgnoreScaleResize => _isIgnoreScaleResize;

        public OrbitRing OrbitRing => _orbit;

        /// <summary>
        /// With a target at 0.002 and a coefficient of 0.5, the speed is 0.001; without a target,
        /// the object's own speed is used.
        /// </summary>
        public override double NormalizedSpeedPerSec =>
            _relativeSpeedTarget ? _relativeSpeedTarget.NormalizedSpeedPerSec * _relativeSpeedCoef : _normalizedOrbitSpeed;

        public float FullSizeScale => _fullSizeScale;
        public float InactiveSizeScale => _inactiveSizeScale;

        public float SunScale => _sunScale;
        public float BlackHoleScale => _blackHoleScale;
        public float BlackHoleMass => _blackHoleMass;

        private void Awake()
        {
            // Any later assignment to Progress, such as the saved value from
            // SpaceObjects.FillWithContent, replaces this starting point.
            Progress = _startOrbitT;
            // The original scales have to be captured before AsBramfaturaView changes them, or
            // AsRegularView would have nothing to restore.
            _origXYScale = _orbit.EllipseGenerator.XYScale;
            _origZScale = _orbit.EllipseGenerator.ZScale;
        }

        public void AsBramfaturaView()
        {
            if (_normalView != null)
            {
                _normalView.SetActive(false);
            }

            if (_bramfaturaView != null)
            {
                _bramfaturaView.SetActive(true);
            }
            // The bramfatura scales are passed XY first, as in AsRegularView.
            _orbit.EllipseGenerator.SetScales(_bramShipOrbitXYScale, _bramShipOrbitZScale);
        }

        public void AsRegularView()
        {
            if (_normalView != null)
            {
                _normalView.SetActive(true);
            }

            if (_bramfaturaView != null)
            {
                _bramfaturaView.SetActive(false);
            }
            _orbit.EllipseGenerator.SetScales(_origXYScale, _origZScale);
        }

        /// <summary>
        /// Unlike the other scale methods, this one does not check IsIgnoreScaleResize.
        /// </summary>
        public void SetScaleFull()
        {
            var scale = FullSizeScale;
            var scaleVec = new Vector3(scale, scale, scale);
            transform.localScale = scaleVec;
            // Only the two direct scale setters set UpdatePosition; the lerp variants leave it as
            // it is.
            UpdatePosition = true;
        }

        public void SetScaleInactive()
        {
            if (IsIgnoreScaleResize)
            {
                return;
            }

            var scale = InactiveSizeScale;
            var scaleVec = new Vector3(scale, scale, scale);
            transform.localScale = scaleVec;
            UpdatePosition = true;
        }

        public void SetScaleFullToInactive(float t)
        {
            if (IsIgnoreScaleResize)
            {
                return;
            }

            var scale = Mathf.Lerp(FullSizeScale, InactiveSizeScale, t);
            // Taking the minimum with the current x scale lets this only shrink, since the scale
            // is kept uniform: with full 10, inactive 2 and t 0.5 the target is 6, but a current
            // scale of 4 stays 4.
            scale = Mathf.Min(transform.localScale.x, scale);
            var scaleVec = new Vector3(scale, scale, scale);
            transform.localScale = scaleVec;
        }

        public void SetScaleInactiveToFull(float t)
        {
            if (IsIgnoreScaleResize)
            {
                return;
            }

            var scale = Mathf.Lerp(InactiveSizeScale, FullSizeScale, t);
            // Taking the maximum with the current scale lets this only grow, so a lower t than in
            // an earlier call has no effect.
            scale = Mathf.Max(transform.localScale.x, scale);

            var scaleVec = new Vector3(scale, scale, scale);
            transform.localScale = scaleVec;
        }
    }
}
