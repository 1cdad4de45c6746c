/*
 * Shows a shock effect on the view's shared effect animator. While the state is shown, the
 * creature flinches at random intervals. Update compares a timer against a randomly drawn wait.
 * When the wait is reached, the creature faces a random direction, plays a take-hit animation with
 * a damage fade, and a new wait is drawn from the configured range. Show restarts the timer with a
 * wait of zero, so the first flinch is due at once.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ShockVisualState : BaseCreatureVisualState
    {
        [SerializeField]
        private Sprite[] _shockStateSprites;

        [SerializeField]
        private Vector2 _playHitIntervalInSecs;

        private Timer _playHitTimer = new Timer();

        private float _nextHit;

        public override CreatureVisualState VisualState => CreatureVisualState.Shock;

        public override void Show()
        {
            base.Show();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: true);
            _creatureView.VisualEffectAnimator.SetSprites(_shockStateSprites);
            _creatureView.VisualEffectAnimator.SetFramerate(_framerate);
            _creatureView.VisualEffectAnimator.Play();
            RefreshSpriteTransform(_visualEffectOffset);
            _playHitTimer.Start();
            _nextHit = 0f;
        }

        public override void Hide()
        {
            base.Hide();
            _creatureView.VisualEffectAnimator.Stop();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: false);
        }

        private void Update()
        {
            // Fires once the timer reaches the drawn wait. For example, a range of (1, 3) that
            // draws 2.4 gives the next flinch 2.4 s after this one.
            if (_isShowed && !(_playHitTimer.Time < _nextHit))
            {
                Direction direction = CellPosition.RandomDirectionWithoutCenter();
                // The facing is turned to a random direction only to start the hit, then restored
                // silently (applied at the next animation start).
                Direction direction2 = _creatureView.Direction;
                _creatureView.UpdateDirection(direction);
                _creatureView.PlayAnimation(AnimationType.TakeHit, force: false);
                _creatureView.PlayDamageFade();
                _creatureView.UpdateDirection(direction2, silent: true);
                _nextHit = Random.Range(_playHitIntervalInSecs.x, _playHitIntervalInSecs.y);
                // Restarted after the new wait is drawn, so the wait is measured from this flinch.
                _playHitTimer.Start();
            }
        }
    }
}
