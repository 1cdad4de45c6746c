/*
 * Every frame, after Update, computes the orthographic camera's world rectangle and asks each
 * registered culler whether it is visible, then passes the answer to its SetVisible. Cullers join
 * and leave through the static Register and Unregister methods, usually from their OnEnable and
 * OnDisable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [RequireComponent(typeof(Camera))]
    public class Light2DCullingManager : MonoBehaviour
    {
        /// <summary>
        /// Static, so every manager instance drives the same cullers.
        /// </summary>
        private static List<ICuller> _cullers = new List<ICuller>();
        
        private Camera _cam;

        public static void Register(ICuller culler)
        {
            // Repeat registrations are ignored, so one culler is never evaluated twice.
            if (_cullers.IndexOf(culler) == -1)
            {
                _cullers.Add(culler);
            }
        }

        public static void Unregister(ICuller culler)
        {
            _cullers.Remove(culler);
        }

        private void Start()
        {
            _cam = GetComponent<Camera>();
            RefreshCullers();
        }

        private void LateUpdate()
        {
            RefreshCullers();
        }

        private void RefreshCullers()
        {
            // The view height is twice orthographicSize: size 5 at aspect 16/9 gives height 10 and
            // width about 17.78, so left is camera x minus 8.89.
            var size = _cam.orthographicSize * 2;
            var width = size * _cam.aspect;
            
            Vector3 camPos = _cam.transform.position;
            float left = camPos.x - width / 2f;
            float right = camPos.x + width / 2f;
            float bottom = camPos.y - size / 2f;
            float top = camPos.y + size / 2f;

            foreach (var culler in _cullers)
            {
                var vis = culler.IsVisible(_cam, left, right, bottom, top);
                culler.SetVisible(vis);
            }
        }
    }
}
