/*
 * Controls a 2D gameplay camera built on a Cinemachine virtual camera, whose transposer follows a
 * bone under the player, and a PixelPerfectCamera for stepped zoom. SetCameraMode decides what
 * drives the position: the transposer follows the bone in None and PlayerMoving, border scrolling,
 * shaking and obstacle interaction turn the transposer off, and shuttle follow and cut scenes turn
 * the virtual camera off. Each LateUpdate re-enables the brain one frame after Configure, ends
 * border movement while certain screens are open, scrolls at the screen edges for
 * keyboard-and-mouse input, and ties the camera's depth and the audio listener to the follow bone.
 * Direct moves go through ForceCameraPosition and are refused past a set distance from the bone.
 */
using UnityEngine;
using Cinemachine;
using DG.Tweening;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Serialization;

namespace MELLAFEN
{
    [RegisterInState, RequireComponent(typeof(Camera))]
    public class GameCamera : MonoBehaviour
    {
        [SerializeField] private Camera _camera;
        [SerializeField] private CinemachineVirtualCamera _cinemachineCamera;
        [SerializeField] private CinemachineBrain _cinemachineBrain;
        [SerializeField] private PixelPerfectCamera _pixelPerfectCamera;
        [SerializeField] private AudioListener _audioListener;

        [SerializeField] private float _moveOutsideBorderSpeed;
        [SerializeField] private float _moveBorderOffset;
        [SerializeField] private float maxMoveDist;
        /// <summary>
        /// Distance cap used instead of maxMoveDist when the LockCamera setting is on.
        /// </summary>
        [SerializeField] private float maxMoveDistInLockedMode;

        [SerializeField] private int _defaultZoomIndex;
        /// <summary>
        /// PPU values picked by the zoom index; ZoomIn steps toward index 0 and ZoomOut toward the
        /// last entry, each clamped at the ends.
        /// </summary>
        [SerializeField] private int[] _zoomLevels;
        
        /// <summary>
        /// Static, so the chosen zoom index survives across GameCamera instances; -1 means no index
        /// has been chosen yet.
        /// </summary>
        private static int _lastZoom = -1;
        
        private CameraMode _cameraMode;
        private int _currentZoomIndex;
        private float _originalZ;
        /// <summary>
        /// Started by StartBorderLockTimer; edge scrolling waits while its Time is below 1.
        /// </summary>
        private Timer _borderMovePause = new Timer();
        private bool _appHasFocus = true;

        public Camera Camera => _camera;
        public CameraMode CameraMode => _cameraMode;
        public Transform CameraFollowBone => _cinemachineCamera.m_Follow;

        /// <summary>
        /// Adds a transposer with 1.5 damping and a depth offset, makes it follow a new child
        /// object under the given bone, centres on that object, and disables the brain until the
        /// next LateUpdate.
        /// </summary>
        public void Configure(Transform playerFollowBone)
        {
            enabled = true;

            var transposer = _cinemachineCamera.AddCinemachineComponent<CinemachineTransposer>();
            transposer.m_XDamping = 1.5f;
            transposer.m_YDamping = 1.5f;
            transposer.m_FollowOffset = new Vector3(0, 0, transform.position.z);
            var followBone = new GameObject("Camera Follow Bone");
            // Passing false keeps the local values, so the child sits exactly on the player bone.
            followBone.transform.SetParent(playerFollowBone, false);
            _cinemachineCamera.m_Follow = followBone.transform;

            CenterOnFollowTarget();

            _cinemachineBrain.enabled = false;
            _deferredEnableCinemachine = true;
        }

        public void SetDefaultZoom()
        {
            // The first call in a run falls back to the default index; later calls reuse the last
            // index chosen by ZoomIn or ZoomOut.
            if (_lastZoom == -1) _lastZoom = _defaultZoomIndex;
            _currentZoomIndex = _lastZoom;
            _pixelPerfectCamera.assetsPPU = _zoomLevels[_currentZoomIndex];
        }

        /// <summary>
        /// Sets the PPU without changing the zoom index, so the next ZoomIn or ZoomOut steps from
        /// the stored index, not from this value.
        /// </summary>
        public void SetZoom(int assetsPPU)
        {
            _pixelPerfectCamera.assetsPPU = assetsPPU;
        }

        public void ZoomIn()
        {
            _currentZoomIndex--;
            if (_currentZoomIndex < 0) _currentZoomIndex = 0;
            _pixelPerfectCamera.assetsPPU = _zoomLevels[_currentZoomIndex];
            _lastZoom = _currentZoomIndex;
        }

        public void Shake(float duration, float strength)
        {
            if (!SingletonMonoBehaviour<GameSettings>.Instance.ShakeCamera) return;

            // Kill the running shake tween first so that a new shake does not stack on top of it.
            if (_cameraMode == CameraMode.Shaking) transform.DOKill();

            SetCameraMode(CameraMode.Shaking);

            // Shakes with vibrato 10, randomness 90, no snapping and fade-out, then hands control
            // back to the transposer through mode None.
            transform.DOShakePosition(duration, strength, 10, 90, false, true)
                .OnComplete(() => SetCameraMode(CameraMode.None));
        }

        public void ZoomOut()
        {
            _currentZoomIndex++;
            if (_currentZoomIndex >= _zoomLevels.Length) _currentZoomIndex = _zoomLevels.Length - 1;
            _pixelPerfectCamera.assetsPPU = _zoomLevels[_currentZoomIndex];
            _lastZoom = _currentZoomIndex;
        }

        public void SetCameraMode(CameraMode cameraMode)
        {
            var transposer = _cinemachineCamera.GetCinemachineComponent<CinemachineTransposer>();
            // Captured before any change, so a return to PlayerMoving can pin the virtual camera
            // where the border move or shake left it instead of snapping back.
            var prevPos = transform.position;
            var prevMode = _cameraMode;
            _cameraMode = cameraMode;
            
            switch (_cameraMode)
            {
                case CameraMode.PlayerMoving:
                    transposer.enabled = true;
                    if (prevMode == CameraMode.BorderMove || prevMode == CameraMode.Shaking)
                    {
                        transform.DOKill();
                        _cinemachineCamera.ForceCameraPosition(prevPos, transform.rotation);
                    }
                    break;
                case CameraMode.None:
                {
                    // None turns the virtual camera back on after shuttle follow or a cut scene
                    // turned it off; PlayerMoving does not.
                    if (!_cinemachineCamera.enabled) _cinemachineCamera.enabled = true;
                    transposer.enabled = true;
                    break;
                }
                case CameraMode.ShuttleFollow:
                case CameraMode.CutScene:
                    _cinemachineCamera.enabled = false;
                    break;
                case CameraMode.BorderMove:
                case CameraMode.Shaking:
                case CameraMode.ObstacleInteraction:
                    transposer.enabled = false;
                    break;
            }
        }

        public void StartBorderLockTimer()
        {
            _borderMovePause.Start();
        }

        public void CenterOnFollowTarget()
        {
            //resetting offset during force! esp. in battle it needs to center on actor 
            CameraFollowBone.localPosition = Vector3.zero; 
                
            // Keeps the camera's own z, so only x and y jump to the target.
            var followTarget = _cinemachineCamera.m_Follow.transform;
            var position = followTarget.position;
            var transform1 = transform;
				
            _cinemachineCamera.ForceCameraPosition(
                new Vector3(position.x, position.y, transform1.position.z),
                transform1.rotation);
        }

        public void ForcePosition(Vector3 position)
        {
            var transform1 = transform;
            _cinemachineCamera.ForceCameraPosition(
                new Vector3(position.x, position.y, transform1.position.z),
                transform1.rotation);
        }

        /// <summary>
        /// Moves one frame's step along normDir, whose length scales the step; the mode switches to
        /// BorderMove even when the distance cap refuses the move.
        /// </summary>
        public void MoveCamera(Vector2 normDir)
        {
            SetCameraMode(CameraMode.BorderMove);

            var followBone = CameraFollowBone;
            var pos = Time.deltaTime * _moveOutsideBorderSpeed;

            var shift = new Vector3(normDir.x * pos, normDir.y * pos, 0);
            var targetPos = transform.position + shift;
            // Distance is measured in x and y only, from the bone to the step's destination, so
            // the camera halts at its last position inside the cap.
            var distFromAvatar = Vector2.Distance(followBone.position, targetPos);
            
            var maxDistFromAvatar = SingletonMonoBehaviour<GameSettings>.Instance.LockCamera 
                ? maxMoveDistInLockedMode 
                : maxMoveDist;
            
            if (distFromAvatar >= maxDistFromAvatar)
                return;

            _cinemachineCamera.ForceCameraPosition(targetPos, transform.rotation);
        }

        /// <summary>
        /// Unity focus callback: a focus change during border scrolling ends the scroll and
        /// recentres on the follow bone.
        /// </summary>
        public void OnApplicationFocus(bool hasFocus)
        {
            _appHasFocus = hasFocus;

            if (_cameraMode == CameraMode.BorderMove)
            {
                SetCameraMode(CameraMode.None);
                CenterOnFollowTarget();
            }
        }

        public void MoveCameraToPosition(Vector3 targetPosition,float duration)
        {
            transform.DOMove(new Vector3(targetPosition.x, targetPosition.y, transform.position.z), duration)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    
                });
        }

        #region Private Methods

        private void Awake()
        {
            // Initial focus state; OnApplicationFocus updates it afterwards.
            _appHasFocus = Application.isFocused;

            // Depth the camera holds; LateUpdate sets the transposer offset relative to it.
            _originalZ = transform.position.z;
        }

        private void LateUpdate()
        {
            // Re-enables the brain one frame after Configure disabled it.
            if (_deferredEnableCinemachine)
            {
                _deferredEnableCinemachine = false;
                _cinemachineBrain.enabled = true;
            }
            
            var isModalShowing = UI.IsAnyShowing(
                typeof(DungeonHudScreen),
                typeof(DevConsole),
                typeof(SelectGrenadeTarget),
                typeof(SelectUltimateTarget),
                typeof(SelectAbilityTarget),
                typeof(SelectShootTarget),
                typeof(SelectPlaceableTarget)
            );

            // While any listed screen is open, border scrolling ends; the camera recentres only
            // when the EscScreen is also showing.
            if (isModalShowing)
            {
                if (CameraMode == CameraMode.BorderMove)
                {
                    SetCameraMode(CameraMode.None);

                    if (UI.IsShowing<EscScreen>())
                        CenterOnFollowTarget();
                }
            }

            // Edge scrolling runs only with focus, no listed screen open, keyboard-and-mouse
            // input, and mode None or BorderMove.
            if (!isModalShowing && _appHasFocus)
            {
                if (SingletonMonoBehaviour<InputController>.Instance.Mode==InputController.InputMode.KeyboardAndMouse)
                {
                    if (_cameraMode == CameraMode.None ||
                        _cameraMode == CameraMode.BorderMove)
                    {
                        ProcessBorderMove();
                    }
                }
            }
            
            var transposer = _cinemachineCamera.GetCinemachineComponent<CinemachineTransposer>();
            var followBone = CameraFollowBone.transform;
            var listener = _audioListener.transform;

            var followBonePos = followBone.position;
            // The offset makes the camera's z equal the original z whatever the bone's depth: with
            // an original z of -10 and a bone z of 2, the offset is -12 and the camera sits at
            // -10.
            var z = _originalZ - followBonePos.z;

            transposer.m_FollowOffset = new Vector3(0, 0, z);

            listener.position = followBonePos;
            listener.localPosition = Vector3.zero;
        }

        private void ProcessBorderMove()
        {
            // Edge scrolling pauses while the timer has started and its Time is under 1.
            if (_borderMovePause.Started && _borderMovePause.Time < 1f)
                return;

            var mousePos = Input.mousePosition;
            var brokenBorder = false;

            var shiftX = 0f;
            var shiftY = 0f;

            // On a 1920-wide screen with offset 10, a mouse x of 1910 or more scrolls right.
            if (mousePos.x >= Screen.width - _moveBorderOffset)
            {
                brokenBorder = true;
                shiftX = 1f;
            }

            // Checked after the right edge, so it wins when both match on a screen narrower than
            // twice the offset.
            if (mousePos.x <= _moveBorderOffset)
            {
                brokenBorder = true;
                shiftX = -1f;
            }

            if (mousePos.y >= Screen.height - _moveBorderOffset)
            {
                brokenBorder = true;
                shiftY = 1f;
            }

            if (mousePos.y <= _moveBorderOffset)
            {
                brokenBorder = true;
                shiftY = -1f;
            }

            // At a corner both axes are set to 1, so diagonal scrolling moves about 1.41 times as
            // far per frame.
            if (!brokenBorder || 
                _cameraMode == CameraMode.CutScene) return;

            SetCameraMode(CameraMode.BorderMove);
            var followBone = CameraFollowBone;
            var pos = Time.deltaTime * _moveOutsideBorderSpeed;

            var shift = new Vector3(shiftX * pos, shiftY * pos, 0);
            var newPosition = transform.position + shift;
            var distFromAvatar = Vector2.Distance(followBone.position, newPosition);
            
            var maxDistFromAvatar = SingletonMonoBehaviour<GameSettings>.Instance.LockCamera 
                ? maxMoveDistInLockedMode 
                : maxMoveDist;
            
            // Destinations at or beyond the cap are dropped, although the mode is already
            // BorderMove and the transposer is off.
            if (distFromAvatar >= maxDistFromAvatar)
                return;

            _cinemachineCamera.ForceCameraPosition(newPosition, transform.rotation);
        }

        private bool _deferredEnableCinemachine;

        #endregion
    }
}
