/*
 * Slides the root-motion bone in world space from where it stood at start to a destination cell's
 * world position over Duration, then holds it there for _delay more before finishing. Time
 * advances by deltaTime times TimeScale. With ControlsCamera set, the camera mode is chosen from
 * the center and lock settings at start, and the follow bone moves along the same path. LateUpdate
 * clears PlayerMoving once the animation is no longer in progress.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class MoveToPositionAnimation : CreatureAnimation
    {
        [SerializeField] private float _delay;
        [Inject(false, AllowNull = true)] private readonly MapRenderer _mapRenderer;
        [Inject(false, AllowNull = true)] private readonly GameCamera _gameCamera;
        
        public bool ControlsCamera { get; set; }
        private Vector3 _startPosition;
        private CellPosition _destPos;
        private float _time;
        
        public void Initialize(CellPosition destPos)
        {
            _destPos = destPos;
        }

        public void SetDelay(float delay)
        {
            _delay = delay;
        }

        protected override void StartAnimation()
        {
            base.StartAnimation();
            _startPosition = _rootMotionBone.position;
            _time = 0;
            
            
            if (ControlsCamera)
            {
                if (SingletonMonoBehaviour<GameSettings>.Instance.CenterCameraOnMove ||
                    SingletonMonoBehaviour<GameSettings>.Instance.LockCamera)
                {
                    _gameCamera.SetCameraMode(CameraMode.PlayerMoving);
                }
                else
                {
                    _gameCamera.SetCameraMode(CameraMode.BorderMove);
                }
            }
        }
        
        protected override void FinishAnimation()
        {
            base.FinishAnimation();
            if (ControlsCamera)
            {
                if (SingletonMonoBehaviour<GameSettings>.Instance.CenterCameraOnMove ||
                    SingletonMonoBehaviour<GameSettings>.Instance.LockCamera)
                {
                    _gameCamera.CameraFollowBone.localPosition = Vector3.zero;
                }
            }
        }

        public override void Process(float deltaTime)
        {
            // The destination is recomputed on every Process call, so the bone follows a change in
            // the cell's world position.
            var destPos = _mapRenderer.GetCreatureWorldPos(_destPos);
            _time += deltaTime * TimeScale;

            if (ControlsCamera)
            {
                // The camera path spans Duration plus _delay, so the camera trails the creature
                // and arrives when the animation finishes. For example, with Duration 0.5 and
                // delay 0.1, at 0.5 s the camera is about 83% of the way there.
                _gameCamera.CameraFollowBone.transform.position = Vector3.Lerp(_startPosition, destPos, _time / (Duration + _delay));
            }
            
            if (_time >= Duration)
            {
                _rootMotionBone.position = destPos;
                // Here _delay acts as a hold after arrival rather than a wait before moving.
                if (_time - Duration >= _delay)
                {
                    FinishAnimation();
                }
            }
            else
            {
                _rootMotionBone.position = Vector3.Lerp(_startPosition, destPos, _time / Duration);
            }
        }

        /// <summary>
        /// Runs every frame and drops PlayerMoving once this animation is no longer in progress.
        /// </summary>
        private void LateUpdate()
        {
            if (ControlsCamera && !AnimationInProgress && _gameCamera.CameraMode == CameraMode.PlayerMoving)
            {
                _gameCamera.SetCameraMode(CameraMode.None);
            }
        }
    }
}
