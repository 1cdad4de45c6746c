/*
 * Plays a one-shot muzzle flash. Play starts a coroutine that activates the object and drives the
 * Light2D intensity along the curve until the time of its last key, copying a scaled value onto
 * the optional additional light. At the end it deactivates the object, and OnDisable destroys it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    [RequireComponent(typeof(Light2D))]
    public class Muzzle : MonoBehaviour
    {
        [Tooltip("кривая яркости вспышки")]
        [SerializeField]
        AnimationCurve _muzzleIntensityCurve;
        [SerializeField]
        float _additLightIntencityMult = 1f;
        [SerializeField]
        Light2D _additionalLight;

        Light2D _muzzleLight;

        public void Play(Vector3 dest)
        {
            _muzzleLight = GetComponent<Light2D>();
            StartCoroutine(ProcessShotMuzzle());
        }

        System.Collections.IEnumerator ProcessShotMuzzle()
        {
            gameObject.SetActive(true);
            _muzzleLight.intensity = 0f;
            AnimationCurve curve = _muzzleIntensityCurve;

            // The flash lasts until the time of the curve's last key. An empty curve gives 0, so
            // the loop still runs for one frame.
            var duration = curve.length > 0 ? curve[curve.length - 1].time : 0f;
            float time = 0f;

            while (time <= duration)
            {
                time += Time.deltaTime;
                _muzzleLight.intensity = curve.Evaluate(time);
                if (_additionalLight != null)
                    _additionalLight.intensity = _muzzleLight.intensity * _additLightIntencityMult;
                yield return new WaitForEndOfFrame();
            }
            // Deactivating triggers OnDisable, which destroys the object, so each instance flashes
            // only once.
            gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            Destroy(gameObject);
        }
    }
}
