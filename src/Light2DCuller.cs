/*
 * Lets a 2D point light be switched off while it cannot reach the view. The culler registers with
 * Light2DCullingManager while enabled. It counts as visible when the circle of the light's outer
 * radius overlaps the camera rectangle.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    public class Light2DCuller : MonoBehaviour, ICuller
    {
        private Light2D _light2D;

        private void Awake()
        {
            _light2D = GetComponent<Light2D>();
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
            Vector2 pos = _light2D.transform.position;
            float radius = _light2D.pointLightOuterRadius;

            // clamp
            float cx = Mathf.Clamp(pos.x, left, right);
            float cy = Mathf.Clamp(pos.y, bottom, top);

            // vector
            float dx = pos.x - cx;
            float dy = pos.y - cy;

            return dx * dx + dy * dy <= radius * radius;
        }

        public void SetVisible(bool val)
        {
            // Only the light component is toggled; this culler stays enabled and registered.
            _light2D.enabled = val;
        }
    }
}
