/*
 * Drives a 2D light's intensity along a curve and deactivates the object once the time passes the
 * curve's last key. _lifeTime is read again from the curve each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    public class ExplosionLightUpdater : MonoBehaviour
    {
        [SerializeField] private Light2D _light2D;
        [SerializeField] private AnimationCurve _animationCurve;

        private float _time;
        private float _lifeTime;

        private void OnEnable()
        {
            _lifeTime = _animationCurve[_animationCurve.length - 1].time;
        }

        private void Update()
        {
            _light2D.intensity = _animationCurve.Evaluate(_time);
            _time += Time.deltaTime;

            if (_time >= _lifeTime)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
