/*
 * Animates the starmap UI camera's position and zoom toward one planet, or toward a view framing
 * two planets, and keeps a 3D sun and the orbit graphics in step with the zoom. Initialize must
 * run before any zoom, because it records each orbit user's starting scale. ConfigureFakeSun must
 * supply the sun before the first LateUpdate, since the sun is moved every frame. A Move call
 * captures start and target values and resets progress, then Update advances position and zoom
 * along their own curves until both reach 1. InstantZoomOnPlanet jumps straight to the
 * single-planet view and cancels any running animation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class UIStarmapCameraOperator : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField]
        private UIComponentCamera _uIComponentCamera;

        [Header("UI Camera Zoom Settings")]
        [SerializeField]
        private int _canvasWidth;

        [SerializeField]
        private int _canvasHeight;

        [SerializeField]
        private float _singlePlanetZoom;

        [SerializeField]
        private int _multipleZoomPadding;

        [SerializeField]
        private float _multiplePlanetZoom;

        /// <summary>
        /// At 0 the target sits at the destination planet, and at 1 it sits at the current planet.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float _distanceFromDestinationPlanet;

        [SerializeField]
        private AnimationCurve _zoomCurve;

        [SerializeField]
        private float _zoomTimeInSeconds;

        [SerializeField]
        private Vector2 _zoomPointOffset;

        [Header("UI Camera Travel Settings")]
        [SerializeField]
        private AnimationCurve _travelCurve;

        [SerializeField]
        private float _travelTimeInSeconds;

        [Header("Sun Settings")]
        [SerializeField]
        private RectTransform _sunPositionTransform;

        [SerializeField]
        private float _sunDistanceFromCamera;

        [SerializeField]
        private float _standardSunScale = 1f;

        /// <summary>
        /// Supplied by Initialize and iterated on every zoom step.
        /// </summary>
        private UiOrbitUser[] _orbitUsers;
        private Transform _fakeSunTransform;

        private bool _isMoving;
        private Vector2 _startPosition;
        private Vector2 _desiredPosition;
        private float _currentTravelProgress;

        private float _startZoom;
        private float _desiredZoom;
        private float _currentZoomProgress;

        /// <summary>
        /// Each orbit user's x scale at Initialize, used as the base that zoom divides.
        /// </summary>
        private Dictionary<UiOrbitUser, float> _standardOrbitUserScales;

        public void Initialize(UiOrbitUser[] orbitUsers)
        {
            _orbitUsers = orbitUsers;
            InitializeOrbitUsers();
        }

        public void ConfigureFakeSun(Transform fakeSunTransform)
        {
            _fakeSunTransform = fakeSunTransform;
        }

        public void Move(RectTransform currentPlanet, RectTransform destinationPlanet)
        {
            _startPosition = _uIComponentCamera.CurrentPosition;
            // For example, current planet (0,0), destination (100,0), distance 0.25 and zero
            // offset give 100 + (-100 × 0.25) = (75,0).
            _desiredPosition = destinationPlanet.anchoredPosition
                               + (currentPlanet.anchoredPosition - destinationPlanet.anchoredPosition) * _distanceFromDestinationPlanet
                               - _zoomPointOffset;
            _startZoom = _uIComponentCamera.CurrentZoom;
            // Chooses the zoom that fits both planets, plus padding, inside the canvas.
            _desiredZoom = CalculateZoom(currentPlanet, destinationPlanet);
            _isMoving = true;

            _currentTravelProgress = 0f;
            _currentZoomProgress = 0f;
        }

        public void Move(RectTransform desiredPlanet)
        {
            _startPosition = _uIComponentCamera.CurrentPosition;
            _desiredPosition = desiredPlanet.anchoredPosition - _zoomPointOffset;
            _startZoom = _uIComponentCamera.CurrentZoom;
            _desiredZoom = _singlePlanetZoom;
            _isMoving = true;

            _currentTravelProgress = 0f;
            _currentZoomProgress = 0f;
        }

        public void InstantZoomOnPlanet(RectTransform planet)
        {
            // Stops Update from continuing an earlier Move animation.
            _isMoving = false;
            _uIComponentCamera.CurrentPosition = planet.anchoredPosition - _zoomPointOffset;
            _uIComponentCamera.CurrentZoom = _singlePlanetZoom;
            SetScaleToSun(_singlePlanetZoom);
            SetScaleForOrbits(_singlePlanetZoom);
        }

        private void InitializeOrbitUsers()
        {
            _standardOrbitUserScales = new Dictionary<UiOrbitUser, float>();

            foreach (var user in _orbitUsers)
            {
                _standardOrbitUserScales[user] = user.GetComponent<RectTransform>().localScale.x;
            }
        }

        private float CalculateZoom(RectTransform currentPlanet, RectTransform destinationPlanet)
        {
            // For example, on a 1920×1080 canvas with planets 400 apart in x and 100 apart in y
            // and padding 200: xRange is 600 and yRange is 300, giving 3.2 and 3.6, so the zoom is
            // 3.2.
            var xRange = Mathf.Abs(currentPlanet.anchoredPosition.x - destinationPlanet.anchoredPosition.x) + _multipleZoomPadding;
            var yRange = Mathf.Abs(currentPlanet.anchoredPosition.y - destinationPlanet.anchoredPosition.y) + _multipleZoomPadding;

            // Mathf.Abs makes the ranges floats, so these are float divisions. With zero padding
            // and both planets on the same coordinate, that axis's range is 0, its zoom is
            // infinity, and Min picks the other axis.
            var currentYZoom = _canvasHeight / yRange;
            var currentXZoom = _canvasWidth / xRange;

            return Mathf.Min(currentYZoom, currentXZoom);
        }

        private void Update()
        {
            if (!_isMoving)
            {
                return;
            }

            MoveCamera();
            Zoom();

            // The animation ends only when both progress values reach 1. If one finishes first, it
            // keeps advancing past 1 each frame until the other finishes.
            if (IsUICameraMoved() && IsZoomed())
            {
                _isMoving = false;
            }
        }

        private void LateUpdate()
        {
            // Runs every frame, even when idle, and needs both Camera.main and the transform from
            // ConfigureFakeSun.
            MoveFakeSun();
        }

        private void MoveCamera()
        {
            // Each frame adds the elapsed time divided by the duration. For example, with a 0.5 s
            // duration at 60 fps, each frame adds about 0.033, so the move takes about 30 frames.
            _currentTravelProgress += Time.deltaTime / _travelTimeInSeconds;
            var delta = _travelCurve.Evaluate(_currentTravelProgress);
            var newPosition = _startPosition + (_desiredPosition - _startPosition) * delta;
            _uIComponentCamera.CurrentPosition = newPosition;
        }

        private void MoveFakeSun()
        {
            // The marker position is turned into viewport coordinates, and the sun is placed at
            // that spot, _sunDistanceFromCamera in front of the main camera.
            var viewportPoint = Camera.main.ScreenToViewportPoint(_sunPositionTransform.position);
            var desiredPosition = new Vector3(viewportPoint.x, viewportPoint.y, _sunDistanceFromCamera);
            _fakeSunTransform.position = Camera.main.ViewportToWorldPoint(desiredPosition);
        }

        private void Zoom()
        {
            _currentZoomProgress += Time.deltaTime / _zoomTimeInSeconds;
            var delta = _zoomCurve.Evaluate(_currentZoomProgress);
            var newZoom = _startZoom + (_desiredZoom - _startZoom) * delta;

            _uIComponentCamera.CurrentZoom = newZoom;
            SetScaleToSun(newZoom);
            SetScaleForOrbits(newZoom);
        }

        private void SetScaleForOrbits(float newZoom)
        {
            foreach (var user in _orbitUsers)
            {
                // Orbit users scale inversely with zoom. For example, a base scale of 1 at zoom 2
                // becomes 0.5.
                var newScale = _standardOrbitUserScales[user] / newZoom;
                user.GetComponent<RectTransform>().localScale = new Vector3(newScale, newScale, newScale);
            }
        }

        private void SetScaleToSun(float zoom)
        {
            // The sun scales with zoom. For example, a standard scale of 1 at zoom 2 becomes 2.
            var newScale = zoom * _standardSunScale;
            _fakeSunTransform.localScale = new Vector3(newScale, newScale, newScale);
        }

        private bool IsZoomed()
        {
            // Progress can pass 1 on the last frames, so the curve is evaluated past 1 at least
            // once.
            return _currentZoomProgress >= 1f;
        }

        private bool IsUICameraMoved()
        {
            return _currentTravelProgress >= 1f;
        }
    }
}
