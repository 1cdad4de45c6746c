/*
 * Controls a star's visual: it switches between a normal view object and a Bramfatura view object,
 * scales itself from a SpaceObject's values, and points look-at constraints at a camera target.
 * The active view decides which values apply. The normal view uses SunScale; the other uses
 * BlackHoleScale and writes BlackHoleMass to the static BlackHolePass.HoleMass. AsRegularView or
 * AsBramfaturaView therefore has to be called before SetOrbit or LerpOrbit.
 */
using UnityEngine;
using UnityEngine.Animations;

namespace MELLAFEN
{
    public class SunView : MonoBehaviour
    {
        [SerializeField] 
        private ParticleSystem[] _particleSystems;

        [SerializeField]
        private GameObject _normalView;
        
        [SerializeField] 
        private GameObject _bramfaturaView;

        [SerializeField] 
        private LookAtConstraint[] _lookAtConstraints;

        [SerializeField]
        private EllipseGenerator _ellipseGenerator;
        
        /// <summary>
        /// Adds the target with full weight to each constraint. AddSource appends, so calling this
        /// again adds the target a second time.
        /// </summary>
        public void Initialize(Transform cameraTarget)
        {
            foreach (var constraint in _lookAtConstraints)
            {
                constraint.AddSource(new ConstraintSource
                {
                    weight = 1.0f,
                    sourceTransform = cameraTarget
                });
            }
        }

        public void EnableStarmapMode()
        {
        }

        public void DisableStarmapMode()
        {
        }

        public void AsBramfaturaView()
        {
            _normalView.SetActive(false);
            _bramfaturaView.SetActive(true);
        }

        public void AsRegularView()
        {
            _normalView.SetActive(true);
            _bramfaturaView.SetActive(false);
        }

        // Orbits
        public void SetOrbit(SpaceObject spaceObject)
        {
            // Branches on whether the normal view is active, so the result depends on which view
            // method ran last; unlike LerpOrbit, the ellipse is left untouched.
            if (_normalView.gameObject.activeSelf)
            {
                transform.localScale = new Vector3(spaceObject.SunScale, spaceObject.SunScale, spaceObject.SunScale);
            }
            else
            {
                transform.localScale =
                    new Vector3(spaceObject.BlackHoleScale, spaceObject.BlackHoleScale, spaceObject.BlackHoleScale);
                BlackHolePass.HoleMass = spaceObject.BlackHoleMass;
            }
        }

        /// <summary>
        /// Mathf.Lerp clamps t to 0..1. For example, SunScale 2 and 4 at t 0.5 give scale 3 and set
        /// the ellipse's XYScale.x and ZScale.y to 4.5, keeping their other components.
        /// </summary>
        public void LerpOrbit(SpaceObject a, SpaceObject b, float t)
        {
            if (_normalView.gameObject.activeSelf)
            {
                var interpolatedScale = Mathf.Lerp(a.SunScale, b.SunScale, t);
                transform.localScale =
                    new Vector3(interpolatedScale, interpolatedScale, interpolatedScale);
                _ellipseGenerator.XYScale = new Vector2(interpolatedScale * 1.5f, _ellipseGenerator.XYScale.y);
                _ellipseGenerator.ZScale = new Vector2(_ellipseGenerator.ZScale.x, interpolatedScale * 1.5f);

            }
            else
            {
                var interpolatedScale = Mathf.Lerp(a.BlackHoleScale, b.BlackHoleScale, t);
                var interpolatedMass = Mathf.Lerp(a.BlackHoleMass, b.BlackHoleMass, t);
                transform.localScale =
                    new Vector3(interpolatedScale, interpolatedScale, interpolatedScale);
                _ellipseGenerator.XYScale = new Vector2(interpolatedScale * 1.5f, _ellipseGenerator.XYScale.y);
                _ellipseGenerator.ZScale = new Vector2(_ellipseGenerator.ZScale.x, interpolatedScale * 1.5f);
                BlackHolePass.HoleMass = interpolatedMass;
            }
        }

    }
}
