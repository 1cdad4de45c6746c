/*
 * Shows a location caption after an optional delay and hides it on its own. Show resets the state
 * and either starts the delay timer with the panel transparent, or shows it at once and plays the
 * animation. Update waits for the delay, then reveals the panel and starts counting down to hide
 * it.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class LocationNotification : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI _caption;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Animation _animation;

        /// <summary>
        /// Seconds the panel has been visible. It only grows once the delay has passed, because
        /// Update returns early before that.
        /// </summary>
        private float _timeToHide;
        private float _delay;
        private Timer _delayTimer = new Timer();

        public void Show(float delay)
        {
            gameObject.SetActive(true);

            _timeToHide = 0;
            _delay = delay;

            // A positive delay keeps the panel invisible (alpha 0) and the animation stopped until
            // Update sees the timer reach _delay.
            if (delay > 0)
            {
                _canvasGroup.alpha = 0;
                _delayTimer.Start();
                _animation.Stop();
            }
            else
            {
                _canvasGroup.alpha = 1;
                _delayTimer.Pause();
                _animation.Play();
            }
        }

        public void ConfigureCaption(string text)
        {
            _caption.text = text;
            Localization.ActualizeFontAndSize(_caption, TextContext.TooltipCaption);
        }

        private void Update()
        {
            if (_delayTimer.Started)
            {
                if (_delayTimer.Time < _delay)
                {
                    return;
                }

                // The timer is paused once the delay is reached, so this block runs only once per
                // Show. After that, the code below counts the display time.
                _canvasGroup.alpha = 1;
                _delayTimer.Pause();

                if (!_animation.isPlaying)
                {
                    _animation.Play();
                }
            }

            _timeToHide += Time.deltaTime;
            // Hides the panel 10 seconds after it became visible. For example, Show(2) reveals it
            // at about 2 s and hides it at about 12 s.
            if (_timeToHide >= 10f)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
