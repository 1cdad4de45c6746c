/*
 * Shows an alert sprite above a creature's collider and fades it out on request. Notify places the
 * sprite, makes it fully opaque and starts its frame animation. StopNotifying begins a fade, which
 * Update drives by evaluating a curve over elapsed time. ImmediatelyStopNotifying hides the sprite
 * at once. The state value means Update only works while the alert is disappearing, and
 * IsVisibleNow is true in every state except Hidden.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class CreatureNotificationView : MonoBehaviour
    {
        private enum AlertState
        {
            Appearing,
            Disappearing,
            Hidden
        }

        [SerializeField]
        private BoxCollider2D _collider;

        [SerializeField]
        private SpriteRenderer _spriteRenderer;

        [SerializeField]
        private FrameAnimator _animator;

        [Header("Disappear Settings")]
        [SerializeField]
        private AnimationCurve _disappearCurve;

        [SerializeField]
        [Min(0.05f)]
        private float _disappearTimeInSeconds;

        /// <summary>
        /// Starts as Hidden, which matches the zero alpha that Awake sets.
        /// </summary>
        private AlertState _currentState = AlertState.Hidden;

        private float _disappearingProgress;

        public bool IsVisibleNow => _currentState != AlertState.Hidden;

        public void Notify()
        {
            _currentState = AlertState.Appearing;
            // Raises the collider's centre offset by its full height. For example, offset (0, 0.5)
            // with size (1, 1) gives (0, 1.5).
            Vector2 vector = _collider.offset + new Vector2(0f, _collider.size.y);
            base.transform.localPosition = vector;
            _spriteRenderer.color = _spriteRenderer.color.WithA(1f);
            _animator.Play();
        }

        public void StopNotifying()
        {
            // Calls made while the alert is already fading or hidden are ignored, so repeated
            // stops do not restart the fade.
            if (_currentState != AlertState.Hidden && _currentState != AlertState.Disappearing)
            {
                _disappearingProgress = 0f;
                _currentState = AlertState.Disappearing;
            }
        }

        public void SetOffsetIndex(int index, float xOffset)
        {
            Vector2 vector = _collider.offset + new Vector2(0f, _collider.size.y);
            // Shifts the Notify position sideways by index times xOffset. For example, index 2
            // with xOffset 0.3 moves the sprite 0.6 along x.
            base.transform.localPosition = vector + new Vector2((float)index * xOffset, 0f);
        }

        public void ImmediatelyStopNotifying()
        {
            // Skips the fade. Setting Hidden also keeps Update from writing the alpha again.
            _currentState = AlertState.Hidden;
            _spriteRenderer.color = _spriteRenderer.color.WithA(0f);
        }

        public void SetGraphicsEnabled(bool isEnabled)
        {
            // Toggles only the renderer. State and alpha are left as they are, so IsVisibleNow
            // does not change.
            _spriteRenderer.enabled = isEnabled;
        }

        private void Awake()
        {
            _spriteRenderer.color = _spriteRenderer.color.WithA(0f);
        }

        private void Update()
        {
            if (_currentState != AlertState.Disappearing)
            {
                return;
            }

            _disappearingProgress += Time.deltaTime;
            // Normalised fade time. With a 0.5 s duration, 0.25 s elapsed gives t = 0.5. The
            // Min(0.05) attribute keeps inspector values for the divisor above zero.
            float t = _disappearingProgress / _disappearTimeInSeconds;
            float a = _disappearCurve.Evaluate(t);
            // Clamped because the curve may return values outside the 0 to 1 range.
            _spriteRenderer.color = _spriteRenderer.color.WithA(Mathf.Clamp(a, 0f, 1f));
            // Once elapsed time reaches the duration, the state becomes Hidden. The last alpha
            // written is the curve's value at t of 1 or more.
            if (_disappearingProgress >= _disappearTimeInSeconds)
            {
                _currentState = AlertState.Hidden;
            }
        }
    }
}
