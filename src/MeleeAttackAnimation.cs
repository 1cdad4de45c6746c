/*
 * Lunges the root-motion bone from its start position toward the victim's cell and back, raising
 * OnHitFrameReached once at the peak. After an optional delay, the bone reaches the point _maxT of
 * the way to the victim at _meleeHitDuration and is back at the start by Duration. The animation
 * finishes once more than 0.1 s of scaled time has passed beyond Duration. When ControlsCamera is
 * set, the camera enters PlayerMoving mode and its follow bone is pinned to the start position
 * until the animation finishes.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class MeleeAttackAnimation : CreatureAnimation
    {
        [SerializeField] private float _delay = 0f;
        [SerializeField] private float _maxT;
        [SerializeField] private float _meleeHitDuration;
        [Inject(false, AllowNull = true)] private readonly MapRenderer _mapRenderer;
        [Inject(false, AllowNull = true)] private readonly GameCamera _gameCamera;

        public bool ControlsCamera { get; set; }
        
        private Timer _delayTimer = new Timer();

        private CellPosition _victimPos;
        private bool _wasHit;
        private Vector3 _startPosition;
        
        public event Action OnHitFrameReached = () => { };
        
        public void Initialize(CellPosition victimPos)
        {
            _victimPos = victimPos;
        }

        protected override void StartAnimation()
        {
            base.StartAnimation();
            _delayTimer.Start();
            _wasHit = false;
            // The start position is recorded in world space, as is all of this animation's
            // movement.
            _startPosition = _rootMotionBone.position;
            
            if (ControlsCamera)
            {
                _gameCamera.SetCameraMode(CameraMode.PlayerMoving);
            }
        }

        protected override void FinishAnimation()
        {
            base.FinishAnimation();
            // Resets the camera only if it is still in PlayerMoving, so a mode changed elsewhere
            // in the meantime is left alone.
            if (ControlsCamera && _gameCamera.CameraMode == CameraMode.PlayerMoving)
            {
                _gameCamera.CameraFollowBone.localPosition = Vector3.zero;
                _gameCamera.SetCameraMode(CameraMode.None);
            }
        }

        public void SetHitTime(float hitTime)
        {
            _meleeHitDuration = hitTime;
        }

        public void SetMaxT(float t)
        {
            _maxT = t;
        }

        public void SetDelay(float delay)
        {
            _delay = delay;
        }

        public override void Process(float deltaTime)
        {
            // The speed setting multiplies the timer's reading, and any unlisted value keeps a
            // scale of 1. At X2, for example, a 0.2 delay passes after 0.1 s of timer time.
            var timeScale = 1.0f;
            switch (SingletonMonoBehaviour<GameSettings>.Instance.CreatureAnimationSpeed)
            {
                case CreatureAnimationSpeed.X2:
                    timeScale = 2;
                    break;
                case CreatureAnimationSpeed.X4:
                    timeScale = 4;
                    break;
                case CreatureAnimationSpeed.X8:
                    timeScale = 8;
                    break;
            }

            if (ControlsCamera)
            {
                _gameCamera.CameraFollowBone.position = _startPosition;
            }
            if (_delayTimer.Time * timeScale < _delay)
                return;
            var victimWorldPos = _mapRenderer.GetCreatureWorldPos(_victimPos);
            // dir is the peak point of the lunge, not a direction. With _maxT 0.5 it lies halfway
            // to the victim.
            var dir = Vector3.Lerp(_startPosition, victimWorldPos, _maxT);
            var sec = _delayTimer.Time * timeScale - _delay;

            // Past Duration the bone is held at the start. The hit event is still raised before
            // FinishAnimation if frame steps skipped over the peak branch.
            if (sec > Duration)
            {
                _rootMotionBone.position = _startPosition;
                if (sec - Duration > 0.1f)
                {
                    if (!_wasHit)
                    {
                        _wasHit = true;
                        OnHitFrameReached();
                    }

                    FinishAnimation();
                }
                return;
            }

            if (sec < _meleeHitDuration)
            {
                _rootMotionBone.position = Vector3.Lerp(_startPosition, dir, sec / _meleeHitDuration);
            }
            else
            {
                _rootMotionBone.position =
                    Vector3.Lerp(dir, _startPosition, (sec - _meleeHitDuration) / (Duration - _meleeHitDuration));
            }

            // Raised only once per play, because StartAnimation resets _wasHit.
            if (sec >= _meleeHitDuration && !_wasHit)
            {
                OnHitFrameReached();
                _wasHit = true;
            }
        }
    }
}
