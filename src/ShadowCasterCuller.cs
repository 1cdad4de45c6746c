/*
 * Culls a 2D shadow caster by its position on screen. The culler registers with
 * Light2DCullingManager while enabled. It turns the ShadowCaster2D off when the object's pivot
 * falls outside the viewport widened by a margin.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    public class ShadowCasterCuller : MonoBehaviour, ICuller
    {
        /// <summary>
        /// The margin is in viewport units, fractions of the screen: 0.2 accepts points from -0.2
        /// to 1.2 on each axis.
        /// </summary>
        [SerializeField] private float _allowedRadiusAutOfScreen = 0.2f;

        private ShadowCaster2D _shadowCaster;

        private void Awake()
        {
            _shadowCaster = GetComponent<ShadowCaster2D>();
        }

        private void OnEnable()
        {
            Light2DCullingManager.Register(this);
        }

        private void OnDisable()
        {
            Light2DCullingManager.Unregister(this);
        }

        public bool IsVisible(Camera cam, float left, float right, float bottom, float top)
        {
            // Uses the camera projection and ignores the rectangle arguments; only the transform
            // position is tested, not the caster's shape.
            Vector3 viewportPoint = cam.WorldToViewportPoint(_shadowCaster.transform.position);

            return viewportPoint.x > -_allowedRadiusAutOfScreen
                   && viewportPoint.x < 1f + _allowedRadiusAutOfScreen
                   && viewportPoint.y > -_allowedRadiusAutOfScreen
                   && viewportPoint.y < 1 + _allowedRadiusAutOfScreen;
        }

        public void SetVisible(bool val)
        {
            // Only the ShadowCaster2D is toggled, so this culler keeps being evaluated.
            _shadowCaster.enabled = val;
        }
    }
}
