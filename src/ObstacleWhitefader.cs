/*
 * Flashes the obstacle sprite after damage. A health change records the delay and starts a timer.
 * Each LateUpdate then sets only the renderer's alpha: after the delay it follows the fade curve,
 * and outside that window it is 0. The timer pauses once the delay plus the global whitefade
 * duration has passed.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ObstacleWhitefader : MapObstacleComponent
    {
        [SerializeField]
        private AnimationCurve _fadeCurve;

        public override bool IsInteractable => false;

        /// <summary>
        /// The timer is shared by every health change, so a new hit starts it again with the latest
        /// delay.
        /// </summary>
        private Timer _fadeTimer = new Timer();

        private float _fadeCurveDuration;

        private float _delay;

        public override void OnMapObstacleHealthChanged(float delay)
        {
            _delay = delay;
            _fadeTimer.Start();
        }

        private void OnEnable()
        {
            // The duration is read from global data whenever the component is enabled.
            _fadeCurveDuration = Data.Global.MapObstacleDamageWhitefadeDuration;
        }

        private void LateUpdate()
        {
            if (!_fadeTimer.Started)
            {
                return;
            }

            // Example with delay 0.2 and duration 0.3: at 0.1 alpha is 0, at 0.3 it is curve(0.1),
            // and past 0.5 the timer pauses.
            var fadeTimerExceedAnimationDuration = _fadeTimer.Time > _delay + _fadeCurveDuration;
            if (fadeTimerExceedAnimationDuration)
            {
                _fadeTimer.Pause();
            }

            var currentSpriteColor = _mapObstacle.Renderer.color;
            // The curve is sampled from 0 at the end of the delay, so its own keys should span the
            // global duration.
            if (!fadeTimerExceedAnimationDuration && _fadeTimer.Time > _delay)
            {
                var fadeCurve = _fadeCurve;
                _mapObstacle.Renderer.color = new Color(currentSpriteColor.r,
                    currentSpriteColor.g,
                    currentSpriteColor.b,
                    fadeCurve.Evaluate(_fadeTimer.Time - _delay));
            }
            else
            {
                // Covers both the wait before the delay ends and the frame that pauses the timer.
                _mapObstacle.Renderer.color = new Color(currentSpriteColor.r,
                    currentSpriteColor.g,
                    currentSpriteColor.b,
                    0f);
            }
        }
    }
}
