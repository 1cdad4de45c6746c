/*
 * Drives the player ship's view. It computes orbit and travel speeds from meters-per-day settings
 * and tracks the travel state. It eases the ship toward points given by SetPositionSmooth, and
 * ends travel when FinishTravelOnSmoothEnd was requested and the ship is close enough. Each frame,
 * Update picks a heading (the orbit center, or the heading stored for travel) and turns both the
 * ship model and, after an elastic delay, the camera toward it. Camera modes (main, ship screen,
 * module cameras) are switched through the TravelingCameraManager. _lastValidRotation is kept so
 * the camera can be restored on leaving the ship screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Cinemachine;

namespace MELLAFEN
{
    [RegisterInState]
    public class Spaceship : OrbitUser, IWrapTypeOnSave
    {
        public const int SECONDS_IN_DAY = 86400; // one day in seconds

        public int SpaceEngineSoundID { get; set; } = -1;

        /// <summary>
        /// Both speeds are in meters per game day. The public properties divide them by
        /// SECONDS_IN_DAY to get per-second values.
        /// </summary>
        [SerializeField] double _orbitalSpeedMetersPerDay = 5;
        [SerializeField] double _travelSpeedMetersPerDay = 6;

        [SerializeField] private Camera _camera = default;
        [SerializeField] private CinemachineBrain _cinemachineBrain = default;
        [SerializeField] private TravelingCameraManager _cameraManager = default;

        [SerializeField] private Volume _normalVolume = default;
        [SerializeField] private Volume _bramfaturaVolume = default;
        [SerializeField] private Volume _bramfaturaTransitVolume = default;

        [SerializeField] private Transform _spaceshipView = default;
        [SerializeField] private SpaceshipSkin _spaceshipSkin = default;

        [SerializeField] private Transform _uiAnchorsParent = default;
        /// <summary>
        /// Filled once in Awake from the children of _uiAnchorsParent, keyed by child name.
        /// </summary>
        public Dictionary<string, Transform> UiAnchors { get; } = new Dictionary<string, Transform>();

        [Header("Orbit Rotation Settings")]
        [SerializeField, Min(0f)] float _orbitRotationSpeedPerSec;
        [SerializeField, Range(0f, 1f)] float _minFractionOrbitRotation;
        /// <summary>
        /// Seconds after arrival during which RotateSpaceship keeps the fixed-rate RotateTowards
        /// turn.
        /// </summary>
        [SerializeField] private float _smoothRotationAfterTravelDuration = 0.3f;

        [Inject(false)]
        private readonly TravelMetadata _travelMetadata;

        private OrbitRing _currentOrbit;
        private Transform _travelDest;

        public Camera Camera => _camera;
        public Volume NormalVolume => _normalVolume;
        public Volume BramfaturaVolume => _bramfaturaVolume;
        public Volume BramfaturaTransitVolume => _bramfaturaTransitVolume;

        private bool _isInTravel;
        private bool _isInModuleView;
        private Vector3 _smoothPosition;
        /// <summary>
        /// Set by SetPositionSmooth. Update clears it within 0.1 units of the target, but only when
        /// _finishTravelAfterSmooth is also set.
        /// </summary>
        private bool _moveSmooth;
        private float _moveSmoothSpeed;
        private bool _finishTravelAfterSmooth;

        /// <summary>
        /// Last heading that faced a real target. DisableShipScreenCamera turns the camera back to
        /// it.
        /// </summary>
        private Quaternion _lastValidRotation;

        /// <summary>
        /// Time.time of the last arrival. It opens the post-travel turn window in RotateSpaceship.
        /// </summary>
        private float _lastOnOrbitEnterTime;

        /// <summary>
        /// The view's parent position serves as the ship's point when aiming at an orbit center or
        /// a destination.
        /// </summary>
        private Vector3 _spaceshipViewLocalPosition => _spaceshipView.parent.localPosition;

        public bool IsInTravel => _isInTravel;
        public CinemachineBrain CinemachineBrain => _cinemachineBrain;
        public Vector3 CurrentDestination { get; set; }

        public bool IsAfterTravelMove => _moveSmooth && _finishTravelAfterSmooth;

        public bool IsAfterTraveMoveFinished { get; set; }

        public List<string> ModuleIds => _cameraManager.ModuleIds;
        private Quaternion _smoothMoveRotation;
        public TravelingCameraManager CameraManager => _cameraManager;

        public SpaceshipSkin Skin => _spaceshipSkin;

        public OrbitRing Orbit => _currentOrbit;

        /// <summary>
        /// Orbit fraction covered per second: meters per day, divided by seconds per day, divided
        /// by orbit length. For example, 5 m/day on a 1000 m orbit gives 5 / 86400 / 1000 ≈ 5.8e-8.
        /// The value is 0 with no orbit.
        /// </summary>
        public override double NormalizedSpeedPerSec
        {
            get
            {
                if (_currentOrbit == null)
                    return 0;

                float orbitLength = _currentOrbit.OrbitLengthInMeters;
                return _orbitalSpeedMetersPerDay / SECONDS_IN_DAY / orbitLength;
            }
        }

        public double OrbitalSpeedMetersPerDay
        {
            get => _orbitalSpeedMetersPerDay;
            set => _orbitalSpeedMetersPerDay = value;
        }

        /// <summary>
        /// For example, the default 6 m/day gives 6 / 86400 ≈ 6.9e-5 m/s.
        /// </summary>
        public double TravelSpeedMetersPerSecond => _travelSpeedMetersPerDay / (double)SECONDS_IN_DAY;

        private void Awake()
        {
            UpdatePosition = true;

            if (_uiAnchorsParent != null)
            {
                for (int i = 0; i < _uiAnchorsParent.childCount; i++)
                {
                    Transform child = _uiAnchorsParent.GetChild(i);
                    // Dictionary.Add throws on a second child with the same name, so anchor names
                    // must be unique.
                    UiAnchors.Add(child.name, child);
                }
            }
        }

        public void RefreshVisual(MagnumProgression magnumSpaceship)
        {
            // Each section gets skin level 2 only when all of its listed departments exist,
            // otherwise level 1. Engine and engineering share one condition.
            bool hasModulesForEngine = magnumSpaceship.HasStoreConstructorDepartment && magnumSpaceship.HasProdlineDepartment && magnumSpaceship.HasPurgeBrigadeDepartment;
            bool hasModuleForScience = magnumSpaceship.HasMemoryDefragDepartment;
            bool hasModulesForNavigation = magnumSpaceship.HasNewsAnalyticsDepartment && magnumSpaceship.HasHyperWaveScanDepartment;
            bool hasModulesForCargo = magnumSpaceship.HasWeaponStationDepartment && magnumSpaceship.HasArmorStationDepartment;
            // HQ counts six departments and upgrades at three or more. For example, genome editor,
            // training center and cargo shuttle give 3 and level 2, while any two give level 1.
            int headQuartersModulesCounter = 0;
            if (magnumSpaceship.HasGenomeEditorDepartment)
                headQuartersModulesCounter++;
            if (magnumSpaceship.HasBattleExpCondDepartment)
                headQuartersModulesCounter++;
            if (magnumSpaceship.HasTrainingCenterDepartment)
                headQuartersModulesCounter++;
            if (magnumSpaceship.HasAutonomCapsuleDepartment)
                headQuartersModulesCounter++;
            if (magnumSpaceship.HasTradeShuttleDepartment)
                headQuartersModulesCounter++;
            if (magnumSpaceship.HasCargoShuttleDepartment)
                headQuartersModulesCounter++;

            _spaceshipSkin.SetEngine(hasModulesForEngine ? 2 : 1);
            _spaceshipSkin.SetEngineering(hasModulesForEngine ? 2 : 1);
            _spaceshipSkin.SetScience(hasModuleForScience ? 2 : 1);
            _spaceshipSkin.SetNavigation(hasModulesForNavigation ? 2 : 1);
            _spaceshipSkin.SetCargo(hasModulesForCargo ? 2 : 1);
            _spaceshipSkin.SetHQ(headQuartersModulesCounter >= 3 ? 2 : 1);
        }

        public void SetOrbitingPlanet(Transform planetTransform)
        {
            _spaceshipSkin.SetOrbitingPlanet(planetTransform);
        }

        public void SetIsInBramfatura(bool isInBramfatura)
        {
            _spaceshipSkin.SetIsInBramfatura(isInBramfatura);
        }

        public void ResetOrbitingPlanet()
        {
            _spaceshipSkin.ResetOrbitingPlanet();
        }

        public void SetOrbit(OrbitRing orbitRing)
        {
            _currentOrbit = orbitRing;
        }

        public void SetTravelDest(Transform travelDest)
        {
            _travelDest = travelDest;
        }

        public void TravelStarted()
        {
            _isInTravel = true;       
            UpdatePosition = false;

            // Clears the arrival flags so that a request left from an earlier trip cannot end this
            // one. FinishTravelOnSmoothEnd must be called again.
            IsAfterTraveMoveFinished = false;
            _finishTravelAfterSmooth = false;
            _spaceshipSkin.TravelStarted();
        }

        public void OnOrbitExit()
        {
            // Adds 5 seconds to the elastic timer, which is the threshold RotateCamera checks
            // before moving the camera.
            _elasticAfterDelayTimer.AddTime(5.0f);
        }

        public void TravelFinished()
        {
            _isInTravel = false;
            UpdatePosition = true;
            _elasticAfterDelayTimer.AddTime(5.0f);

        }

        /// <summary>
        /// The heading toward the new point is captured once here. Update reuses it as the travel
        /// heading while _travelDest is set.
        /// </summary>
        public override void SetPositionSmooth(Vector3 newPos, float speed = 1)
        {
            _moveSmooth = true;
            _smoothPosition = newPos;
            _moveSmoothSpeed = speed;

            var dirToDest = _smoothPosition - _spaceshipViewLocalPosition;
            _smoothMoveRotation = Quaternion.LookRotation(dirToDest, Vector3.up);
        }

        public void FinishTravelOnSmoothEnd()
        {
            // Without this flag the smooth move keeps easing toward the point and never calls
            // TravelFinished.
            _finishTravelAfterSmooth = true;
        }

        public void ForceSpaceshipRotation()
        {
            Vector3 dirToTarget;

            // Same target choice as Update, with module view also excluded. Otherwise the ship
            // faces CurrentDestination, with the same -90° yaw offset on the ship view.
            if (_currentOrbit != null && !_finishTravelAfterSmooth && !_isInModuleView)
            {
                var targetPos = _currentOrbit.transform.parent.localPosition;
                dirToTarget = targetPos - _spaceshipViewLocalPosition;
            }
            else
            {
                var targetPos = CurrentDestination;
                dirToTarget = targetPos - _spaceshipViewLocalPosition;
            }

            Quaternion lookRotation = Quaternion.LookRotation(dirToTarget, Vector3.up);
            _spaceshipView.rotation = lookRotation * Quaternion.Euler(0f, -90f, 0f);
        }

        public void SetDefaultCameraRotation()
        {
            _elasticAfterDelayTimer.Pause();
            // With no orbit, the view's own local position is used as the direction, so the camera
            // faces away from the parent's origin.
            Quaternion lookRotation = Quaternion.LookRotation(_currentOrbit != null ? _currentOrbit.transform.parent.localPosition - _spaceshipViewLocalPosition : _spaceshipViewLocalPosition, Vector3.up);

            // Facing camera directly with Y up
            _lastValidRotation = lookRotation;
            _cameraManager.UpdateCameraRotation(lookRotation, true);
        }

        public void EnableShipScreenCamera()
        {
            _cameraManager.SetSpaceShipScreenCamera();
            _isInModuleView = true;

            // RoundRobin keeps the space camera updating in standby while the ship screen shows.
            // DisableShipScreenCamera sets it back to Never.
            _cameraManager.SpaceCamera.m_StandbyUpdate = CinemachineVirtualCameraBase.StandbyUpdateMode.RoundRobin;
        }

        public void SetActiveModuleCamera(string moduleId)
        {
            _cameraManager.ActivateModuleCamera(moduleId);
        }

        public void ToggleCameraRotator(bool val)
        {
            _cameraManager.ToggleCameraRotator(val);

            // The elastic timer is started or paused in step with the rotator.
            if (val) _elasticAfterDelayTimer.Start();
            else _elasticAfterDelayTimer.Pause();
        }

        public void DisableModuleCameras()
        {
            _cameraManager.DisableModuleCameras();
        }

        public void DisableShipScreenCamera()
        {
            _cameraManager.SwitchToMainCamera();
            _cameraManager.UpdateCameraRotation(_lastValidRotation, false); // facing forward
            _cameraManager.RefreshCameraSettings();

            _isInModuleView = false;

            _cameraManager.SpaceCamera.m_StandbyUpdate = CinemachineVirtualCameraBase.StandbyUpdateMode.Never;
        }

        /// <summary>
        /// Delay timer read by RotateCamera. It is started by camera input in Update and by
        /// ToggleCameraRotator, and paused by SetDefaultCameraRotation.
        /// </summary>
        private Timer _elasticAfterDelayTimer = new Timer();

        private void Update()
        {
            if (SingletonMonoBehaviour<SpaceGameMode>.Instance == null)
                return; //do nothing if space mode is not loaded

            if (_moveSmooth)
            {
                // Lerp by deltaTime times speed closes a fixed share of the remaining gap each
                // frame; for example, speed 1 at 60 fps closes about 1/60. Because the ship only
                // eases in and never lands exactly, arrival uses the 0.1 tolerance.
                transform.localPosition = Vector3.Lerp(transform.localPosition, _smoothPosition, Time.deltaTime * _moveSmoothSpeed);
                                
                float diff = Mathf.Abs(Vector3.Distance(transform.localPosition, _smoothPosition));
                if (_finishTravelAfterSmooth && diff <= 0.1f)
                {
                    _moveSmooth = false;
                    _finishTravelAfterSmooth = false;
                    IsAfterTraveMoveFinished = true;
                    // Arrival time starts the short window in which RotateSpaceship turns at a
                    // fixed rate.
                    _lastOnOrbitEnterTime = Time.time;
                    TravelFinished();
                }

            }

            // With the ship screen camera active, position still eases above, but no rotation is
            // applied.
            if (_cameraManager.IsShipScreenCamActive)
                return;

            if (!_isInModuleView)
            {
                if (_cameraManager.HasInput())
                {
                    _elasticAfterDelayTimer.Start();
                }

                Quaternion lookRotation, targetRotation;

                // While orbiting, the ship faces the orbit center with a -90° yaw on the view.
                // During the arrival move the orbit is ignored, so the heading from
                // SetPositionSmooth holds.
                if (_currentOrbit != null && !_finishTravelAfterSmooth)
                {
                    lookRotation = Quaternion.LookRotation(_currentOrbit.transform.parent.localPosition - _spaceshipViewLocalPosition, Vector3.up);
                    targetRotation = lookRotation * Quaternion.Euler(0f, -90f, 0f);
                }
                else if (_travelDest != null)
                {
                    lookRotation = _smoothMoveRotation;
                    targetRotation = _smoothMoveRotation;
                }
                else
                {
                    return; // no orbit, no travel => freeze rotation
                }

                _lastValidRotation = lookRotation; // prevents sticking in last orbit if flying to space object without orbit

                // rotate ship
                RotateSpaceship(targetRotation);

                // rotate camera
                RotateCamera(lookRotation, targetRotation);
            }
        }

        private void RotateCamera(Quaternion rotation, Quaternion targetRotation)
        {
            // The camera is left alone until the elastic timer passes 5 seconds.
            if (_elasticAfterDelayTimer.Time <= 5f) return;

            // The per-frame Slerp fraction is slerpSpeed times deltaTime: about 0.033 at 60 fps
            // for 2, and about 0.013 for 0.8.
            float slerpSpeed = 2f;
            if (_currentOrbit == null) // When no orbit, slerp to nice diagonal forward looking direction                        
            {                            
                rotation = targetRotation;
                rotation *= Quaternion.Euler(20f, 25f, 0f);
                slerpSpeed = 0.8f;
            }

            _cameraManager.UpdateCameraRotation(
                    Quaternion.Slerp(_cameraManager.CurrentCamera.transform.rotation, rotation, slerpSpeed * Time.deltaTime), false);
        }

        private void RotateSpaceship(Quaternion targetRotation)
        {
            // Outside any space object, or within _smoothRotationAfterTravelDuration of arrival,
            // the ship turns at a fixed rate: 90° per second in travel, 30° otherwise.
            if (string.IsNullOrEmpty(_travelMetadata.CurrentSpaceObject) || Time.time < _lastOnOrbitEnterTime + _smoothRotationAfterTravelDuration)
            {
                float speed = _travelMetadata.IsInTravel ? 90f * Time.deltaTime : 30f * Time.deltaTime;
                _spaceshipView.rotation = Quaternion.RotateTowards(_spaceshipView.rotation, targetRotation, speed);
                return;
            }

            // rotation speed is based on _orbitRotationSpeedPerSec
            // since this method is called on update, the interpolation amount is _orbitRotationSpeedPerSec multiplied by dt
            // it is clamped to _minFractionOrbitRotation so the rotation doesn't get too slow at the end
            float lerpSpeed = Mathf.Clamp(_orbitRotationSpeedPerSec * Time.deltaTime, _minFractionOrbitRotation, 1f);
            // For example, speed 3 at dt 0.016 gives 0.048; with _minFractionOrbitRotation at 0.1,
            // the Slerp uses 0.1.
            _spaceshipView.rotation = Quaternion.Slerp(_spaceshipView.rotation, targetRotation, lerpSpeed);
        }

        private void OnDrawGizmos()
        {
            // Draws an orange line to CurrentDestination in play mode while the travel metadata
            // reports travel.
            if (Application.isPlaying && _travelMetadata.IsInTravel)
            {
                Gizmos.color = new Color(1, 0.64f, 0, 1);
                Gizmos.DrawLine(transform.localPosition, CurrentDestination);
            }
        }
    }
}
