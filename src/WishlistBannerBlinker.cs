/*
 * On enable, hides the border and starts a coroutine that waits a delay, plays a sound, animates
 * the border alpha over the curve's duration, then waits `_restartDelay` and repeats. Unity stops
 * the coroutine when the object is disabled, and re-enabling starts a fresh one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class WishlistBannerBlinker : MonoBehaviour
    {
        [SerializeField]
        private Image _border;
        [SerializeField]
        private AnimationCurve _borderCurve;
        [SerializeField]
        private float _initialDelay;
        [SerializeField]
        private float _restartDelay;

        private bool _initialPassed;

        private void OnEnable()
        {
            Color borderColor = _border.color;
            borderColor.a = 0;
            _border.color = borderColor;
            StartCoroutine(ProcessBlink());
        }

        private IEnumerator ProcessBlink()
        {
            var waitTime = _initialPassed ? _restartDelay : _initialDelay;
            while (true)
            {
                if (waitTime <= 0)
                {
                    _initialPassed = false;
                    waitTime = _restartDelay;
                    SingletonMonoBehaviour<SoundController>.Instance.TryPlayUniqueUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EffectReceived);

                    var time = 0f;
                    // The last key's time is the curve duration. After the loop, alpha keeps the
                    // last evaluated value, which may fall short of the curve's final key.
                    var curveLength = _borderCurve[_borderCurve.length - 1].time;
                    while (time <= curveLength)
                    {
                        Color color = _border.color;
                        color.a      = _borderCurve.Evaluate(time);
                        _border.color = color;
                        
                        time += Time.deltaTime;
                        yield return new WaitForEndOfFrame();
                    }
                }
                // The delay counts down by frame time once per end-of-frame. A non-positive delay
                // triggers the blink on the next pass.
                waitTime -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
