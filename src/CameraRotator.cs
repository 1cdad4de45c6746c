/*
 * Orbits a Cinemachine virtual camera by mouse drag and zooms it with the scroll wheel, or turns
 * it toward a requested rotation when no drag is in progress. Each LateUpdate handles rotation
 * input, then rotation smoothing, then zoom, unless a SpaceHudScreen is showing. Drag input builds
 * separate yaw and pitch quaternions whose product is the goal rotation. SetRotation instead
 * switches to an auto mode that slerps toward a target, and the first drag after auto mode
 * rebuilds yaw and pitch from the current orientation. InitializeWithCamera must run before the
 * first LateUpdate, because the rotation steps use the bound camera's transform.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    public class CameraRotator : MonoBehaviour
    {
        [Range(0.1f, 20f), Tooltip("How sensitive the mouse drag to camera rotation")]
        public float mouseRotateSpeed = 3f;
        [SerializeField] 
        private float _maxCameraDistance = 100f;
        [SerializeField, Range(0f, 1f)] 
        private float _currentDistanceT = 0.55f;
        [SerializeField, Range(0f, 1f)] 
        private float _scrollDistanceDelta = 0.05f;
        [SerializeField, Range(0f, 1f)] 
        private float _zoomInertiaDecayRate = 0.9f;
        [SerializeField, Range(0f, 1f)] 
        private float _rotationDampTime = 0.15f;
        [SerializeField, Range(0f, 100)] 
        private float _autoRotationSpeed = 20f;
        public float AutoRotationSpeed
        {
            get { return _autoRotationSpeed;}
            // The setter clamps to 0..100, the same range the inspector allows.
            set => _autoRotationSpeed = Mathf.Clamp(value, 0, 100);
        }
        public bool IsRotating { get; private set; } = false;
        [SerializeField] 
        private float _minCameraDistance;
        
        private Transform _activeCameraTransform;
        private CinemachineFramingTransposer _framingTransposer;

        private Quaternion _yawRotation = Quaternion.identity;
        private Quaternion _pitchRotation = Quaternion.identity;

        private Quaternion _targetRotation;
        private float _zoomVelocity;
        
        private bool _autoRotate;
        
        /// <summary>
        /// Binds to a virtual camera's transform and, if that camera uses a framing transposer,
        /// applies the current zoom fraction; yaw, pitch and the zoom fraction carry over when it
        /// is rebound.
        /// </summary>
        public void InitializeWithCamera(CinemachineVirtualCamera cam)
        {
            _activeCameraTransform = cam.transform;
            _framingTransposer = cam.GetCinemachineComponent<CinemachineFramingTransposer>();
            if (_framingTransposer != null)
                _framingTransposer.m_CameraDistance = Mathf.Lerp(_minCameraDistance, _maxCameraDistance, _currentDistanceT);
        }
        
        /// <summary>
        /// Ignored while the user drags or while disabled; with instant the transform snaps at
        /// once, and auto mode still targets the same rotation, so later frames hold it there.
        /// </summary>
        public void SetRotation(Quaternion rotation, bool instant = false)
        {
            if (HasInput())
                return;
            
            if (!enabled)
                return;
            
            if (instant)
                _activeCameraTransform.rotation = rotation;

            _targetRotation = rotation;
            _autoRotate = true;
        }
        
        public void RefreshRotation()
        {
            // Snaps straight to the drag goal and skips the per-frame smoothing.
            _activeCameraTransform.rotation = _yawRotation * _pitchRotation;
        }
        
        /// <summary>
        /// Counts as a drag only when the component is enabled, the pointer is not over UI, and the
        /// left or middle button is held.
        /// </summary>
        public bool HasInput()
        {
            var isOverUI = UI.EventSystem.IsPointerOverGameObject();
            
            return 
                enabled &&
                !isOverUI && 
                (Input.GetMouseButton(0) || 
                 Input.GetMouseButton(2));
        }

        private void HandleInput()
        {
            HandleRotationInput();
        
            ApplyRotation();
        
            HandleZoomInput();
        }

        private void LateUpdate()
        {
            // While a SpaceHudScreen is open, drag rotation, auto rotation and zoom all pause.
            if (UI.IsAnyShowing(typeof(SpaceHudScreen)))
                return;
            
            HandleInput();
        }

        private void HandleRotationInput()
        {
            if (!HasInput())
                return;

            // Rebuild yaw and pitch from where auto rotation left the camera, so the drag
            // continues from there instead of jumping back to the old drag pose.
            if (_autoRotate)
            {
                SynchronizeRotations();
                _autoRotate = false;
            }

            if (UI.EventSystem.IsPointerOverGameObject())
                return;
            
            // Vertical mouse motion, negated, becomes pitch about the local right axis, and
            // horizontal motion becomes yaw about world up.
            var delta = new Vector2(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X")) * mouseRotateSpeed;

            var xEulerDelta = Quaternion.AngleAxis(delta.x, Vector3.right);

            var yEulerDelta = Quaternion.AngleAxis(delta.y, Vector3.up);

            // Limit the rotation to a cone around camera.forward so that the rotation does not go over the top or bottom.
            var newPitchRotation = _pitchRotation * xEulerDelta;
            var forwardDir = newPitchRotation * Vector3.forward;

            var squareTangent = Mathf.Tan(80 * Mathf.Deg2Rad);

            var xzMag = Mathf.Sqrt(forwardDir.x*forwardDir.x + forwardDir.z*forwardDir.z);
            // Keeps the forward vector within 80 degrees of the horizontal: tan 80° is about 5.67,
            // so with a horizontal length of 0.1 the vertical part is clamped to ±0.567 before
            // LookRotation turns it back into a pitch.
            forwardDir.y = Mathf.Clamp(forwardDir.y, -squareTangent * xzMag, squareTangent * xzMag);
            
            _pitchRotation = Quaternion.LookRotation(forwardDir, Vector3.up);

            _yawRotation *= yEulerDelta;
        }

        private void ApplyRotation()
        {
            var currentRotation = _activeCameraTransform.rotation;
            
            // Auto mode slerps with t = speed × deltaTime, for example 20 × 0.016 = 0.32 per
            // frame; Slerp clamps t at 1, so high speeds at low frame rates snap to the target.
            if (_autoRotate && !HasInput())
            {
                _activeCameraTransform.rotation = Quaternion.Slerp(_activeCameraTransform.rotation, _targetRotation,
                    _autoRotationSpeed * Time.deltaTime);
            }
            else
            {
                var targetRotation = _yawRotation * _pitchRotation;
            
                // Slerp to the final rotation
                _activeCameraTransform.rotation = Quaternion.Slerp(_activeCameraTransform.rotation, targetRotation, _rotationDampTime);
                // Any frame spent in drag smoothing ends auto mode.
                _autoRotate = false;
            }

            // True only when this frame's slerp changed the transform's rotation.
            IsRotating = currentRotation != _activeCameraTransform.rotation;
        }

        private void HandleZoomInput()
        {
            var isOverUI = UI.EventSystem.IsPointerOverGameObject();
            
            var scroll = Input.mouseScrollDelta.y;

            // Scrolling up lowers the velocity, which moves the fraction toward the minimum
            // distance.
            if (!isOverUI && Mathf.Abs(scroll)>Mathf.Epsilon)
                _zoomVelocity-= scroll * _scrollDistanceDelta;

            if (Mathf.Abs(_zoomVelocity) > Mathf.Epsilon)
            {
                // Worked example: one notch with delta 0.05 gives velocity -0.05, so the fraction
                // goes from 0.55 to 0.50; the 0.9 decay then adds -0.045, -0.0405 and so on, about
                // -0.5 in total, so it drifts toward roughly 0.05.
                _currentDistanceT = Mathf.Clamp01(_currentDistanceT + _zoomVelocity);
                if (_framingTransposer != null)
                    _framingTransposer.m_CameraDistance = Mathf.Lerp(_minCameraDistance, _maxCameraDistance, _currentDistanceT);

                _zoomVelocity *= _zoomInertiaDecayRate;
            }
        }
        
        /// <summary>
        /// Splits the current orientation into yaw, taken from the forward vector's horizontal
        /// projection, and pitch, the signed angle from that projection about the right axis; this
        /// matches the yaw × pitch form used by dragging.
        /// </summary>
        private void SynchronizeRotations()
        {
            // Get the current forward direction of activeCameraTransform
            var forward = _activeCameraTransform.rotation * Vector3.forward;

            // Extract yaw and pitch
            var up = Vector3.up;
            var forwardHorizontal = new Vector3(forward.x, 0, forward.z).normalized;
            _yawRotation = Quaternion.LookRotation(forwardHorizontal, up);

            // Compute pitch rotation
            var right = Vector3.Cross(up, forwardHorizontal);
            var pitchAngle = Vector3.SignedAngle(forwardHorizontal, forward, right);
            _pitchRotation = Quaternion.AngleAxis(pitchAngle, Vector3.right);
        }
    }
}
