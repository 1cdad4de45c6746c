/*
 * Pans a pixel-perfect camera with WASD or the arrow keys and zooms it by changing the
 * PixelPerfectCamera's assets PPU from the scroll wheel. Start caches the Camera and the
 * PixelPerfectCamera, so Centrate works only after Start has run. Centrate then moves the view to
 * the centre of a bounds and sets the zoom directly.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Experimental.Rendering.Universal;

namespace MELLAFEN
{
    [RegisterInState, RequireComponent(typeof(Camera))]
    public class FreeViewCameraMover : MonoBehaviour
    {
        private const float MIN_ASSETS_PPU = 10;
        private const float MAX_ASSETS_PPU = 150;
        
        [SerializeField]
        private float _moveSpeed;
        [SerializeField]
        private float _scrollSpeed;

        private Camera _camera = null;
        private PixelPerfectCamera _pixelPerfectCamera = null;

        /// <summary>
        /// Float copy of the PPU so that small per-frame scroll steps add up: with speed 30 and
        /// deltaTime 0.016, one notch adds 0.48, which would be lost if the integer value were
        /// rounded every frame.
        /// </summary>
        private float _currentAssetsPPU;

        public void Centrate(float assetsPPU, Bounds bounds)
        {
            var center = bounds.center;
            _camera.transform.position = new Vector3(center.x, center.y, _camera.transform.position.z);

            // Not clamped to the 10..150 range that scrolling uses.
            _currentAssetsPPU = assetsPPU;
            _pixelPerfectCamera.assetsPPU = Mathf.RoundToInt(_currentAssetsPPU);
        }

        private void Start()
        {
            _camera = gameObject.GetComponent<Camera>();
            _pixelPerfectCamera = gameObject.GetComponent<PixelPerfectCamera>();
            _currentAssetsPPU = _pixelPerfectCamera.assetsPPU;
        }

        private void Update()
        {
            // Holding Left Shift doubles the step, which is applied each frame in world units
            // without deltaTime.
            var moveSpeed = _moveSpeed * (InputHelper.GetKey(KeyCode.LeftShift) ? 2f : 1f);
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
                transform.position += Vector3.up * moveSpeed;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
                transform.position += Vector3.down * moveSpeed;
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
                transform.position += Vector3.left * moveSpeed;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
                transform.position += Vector3.right * moveSpeed;

            var scroll = Input.mouseScrollDelta.y;
            if (!EventSystem.current.IsPointerOverGameObject() && Math.Abs(scroll) > Mathf.Epsilon)
            {
                var curr = _currentAssetsPPU;
                _currentAssetsPPU = Mathf.Clamp(curr + scroll * _scrollSpeed * Time.deltaTime, MIN_ASSETS_PPU, MAX_ASSETS_PPU);

                _pixelPerfectCamera.assetsPPU = Mathf.RoundToInt(_currentAssetsPPU);
            }
        }
    }
}
