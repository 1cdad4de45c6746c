/*
 * Chooses which of several Cinemachine virtual cameras is live by priority and keeps one
 * CameraRotator bound to it. Awake maps module ids to cameras and starts on the space camera. Each
 * switch lowers the old camera's priority to 0, raises the new one's to 10 and rebinds the
 * rotator. The other methods pass rotation, input and speed through to the rotator.
 */
using Cinemachine;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class TravelingCameraManager : MonoBehaviour
    {
        [SerializeField] 
        private CinemachineBrain _cinemachineBrain;
        [SerializeField]
        private CameraRotator _cameraRotator;
        [SerializeField]
        private CinemachineVirtualCamera _spaceCamera;
        [SerializeField]
        private CinemachineVirtualCamera _shipScreenCamera;
        
        public CinemachineVirtualCamera SpaceCamera => _spaceCamera;

        [SerializeField] 
        private List<string> _moduleIds = new List<string>(); 
        public List<string> ModuleIds => _moduleIds;
        
        [SerializeField] 
        private List<CinemachineVirtualCamera> _moduleCamerasList = new List<CinemachineVirtualCamera>();

        private readonly Dictionary<string, CinemachineVirtualCamera> _moduleCameras =
            new Dictionary<string, CinemachineVirtualCamera>();

        public CinemachineVirtualCamera CurrentCamera { get; private set; }

        public bool IsShipScreenCamActive => IsCameraActive(_shipScreenCamera);
        public bool IsRotating => _cameraRotator.IsRotating;

        public float AutoRotationSpeed
        {
            get => _cameraRotator.AutoRotationSpeed;
            set => _cameraRotator.AutoRotationSpeed = value;
        }
        
        private void Awake()
        {
            // Pairs ids and cameras by index up to the shorter list; when an id repeats, the later
            // camera wins.
            for (var i = 0; i < Mathf.Min(_moduleIds.Count, _moduleCamerasList.Count); i++)
            {
                _moduleCameras[_moduleIds[i]] = _moduleCamerasList[i];
            }

            CurrentCamera = _spaceCamera;
            _cameraRotator.InitializeWithCamera(CurrentCamera);
        }
        
        public void SwitchToMainCamera()
        {
            var cam = _spaceCamera;
            SwitchCamera(cam);
        }
        
        public void DisableModuleCameras()
        {
            // Sets every module camera to priority 0 but leaves CurrentCamera unchanged, so a
            // later switch still lowers its priority.
            foreach (var moduleCamera in _moduleCameras)
            {
                moduleCamera.Value.Priority = 0;
            }
        }

        public bool HasInput()
        {
            return _cameraRotator.HasInput();
        }
        
        public void ActivateModuleCamera(string moduleId)
        {
            // Unknown ids are ignored and the current camera stays live.
            if (_moduleCameras.TryGetValue(moduleId, out var cam))
            {
                SwitchCamera(cam);
            }
        }
        
        /// <summary>
        /// Has no effect while the user is dragging or while the rotator is disabled.
        /// </summary>
        public void UpdateCameraRotation(Quaternion rotation, bool instant = false)
        {
            _cameraRotator.SetRotation(rotation, instant);
        }

        public void RefreshCameraSettings()
        {
            _cameraRotator.RefreshRotation();
        }

        public void ToggleCameraRotator(bool val)
        {
            // Disabling stops the rotator's LateUpdate, makes HasInput return false and makes
            // SetRotation do nothing.
            _cameraRotator.enabled = val;
        }
        
        public void SetSpaceShipScreenCamera()
        {
            SwitchCamera(_shipScreenCamera);
        }
        
        private bool IsCameraActive(CinemachineVirtualCamera cam)
        {
            // Asks the brain, not CurrentCamera, which camera is live.
            return _cinemachineBrain.ActiveVirtualCamera == cam;
        }
        
        private void SwitchCamera(CinemachineVirtualCamera newCamera)
        {
            // The null check covers a switch made before Awake has set the current camera.
            if (CurrentCamera != null)
            {
                CurrentCamera.Priority = 0;
            }

            CurrentCamera = newCamera;
            
            CurrentCamera.Priority = 10;
            _cameraRotator.InitializeWithCamera(CurrentCamera);
        }
    }
}
