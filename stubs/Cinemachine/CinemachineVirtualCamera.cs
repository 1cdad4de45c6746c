// Stand-in for Cinemachine: virtual cameras that keep their follow target, priority and body components.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public enum StandbyUpdateMode
        {
            Never,
            RoundRobin
        }

        internal static readonly List<CinemachineVirtualCameraBase> All = new List<CinemachineVirtualCameraBase>();

        public StandbyUpdateMode m_StandbyUpdate;

        public int Priority;

        protected CinemachineVirtualCameraBase()
        {
            All.Add(this);
        }
    }

    /// <summary>
    /// Its body components (transposers) are components on the camera's own object.
    /// </summary>
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_Follow;

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            return GetComponent<T>();
        }

        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var component = GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Puts the camera at once where it is told, with no damping.
        /// </summary>
        public void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.position = pos;
            transform.rotation = rot;
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset;

        public float m_XDamping;

        public float m_YDamping;
    }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_CameraDistance;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        /// <summary>
        /// Cameras switch at once here, so the brain never blends.
        /// </summary>
        public bool IsBlending => false;

        /// <summary>
        /// The live camera: the enabled, active virtual camera of highest priority (the first one
        /// made on a tie).
        /// </summary>
        public CinemachineVirtualCameraBase ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCameraBase best = null;
                foreach (var cam in CinemachineVirtualCameraBase.All)
                {
                    if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy && (best == null || cam.Priority > best.Priority))
                    {
                        best = cam;
                    }
                }

                return best;
            }
        }
    }
}
