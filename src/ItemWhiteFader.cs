/*
 * Pulses a sprite's colour on a loop. It holds normalColor for pauseDuration, then blends toward
 * fadedColor along fadeCurve for fadeDuration, then snaps back and pauses again. One timer,
 * restarted at each phase change, measures both phases.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ItemWhiteFader : MonoBehaviour
    {
        public SpriteRenderer spriteRenderer;
        public Color normalColor;
        public Color fadedColor;
        public AnimationCurve fadeCurve;
        public float fadeDuration;
        public float pauseDuration;

        private Timer _timer = new Timer();
        private bool _paused = false;
        
        /// <summary>
        /// Every enable restarts the cycle in the pause phase.
        /// </summary>
        private void OnEnable()
        {
            spriteRenderer.color = normalColor;
            _timer.Start();
            _paused = true;
        }

        private void OnDisable()
        {
            spriteRenderer.color = normalColor;
        }

        private void Update()
        {
            if (_paused && _timer.Time > pauseDuration)
            {
                _timer.Start();
                _paused = false;
            }

            if (!_paused)
            {
                if (_timer.Time < fadeDuration)
                {
                    // The curve is sampled at elapsed seconds rather than a normalised 0..1, so
                    // its time axis should span fadeDuration.
                    spriteRenderer.color = Color.Lerp(normalColor, fadedColor, fadeCurve.Evaluate(_timer.Time));
                }
                else
                {
                    spriteRenderer.color = normalColor;
                    _paused = true;
                    _timer.Start();
                }
            }
        }
    }
}
