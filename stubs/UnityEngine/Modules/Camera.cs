// Stand-in for the engine's Camera: keeps its settings and maps screen and world points; Render draws nothing.
using System;

namespace UnityEngine
{
    public enum CameraType
    {
        Game = 1,
        SceneView = 2,
        Preview = 4
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera in an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                        return camera;
                }
                return null;
            }
        }

        /// <summary>
        /// A new camera is orthographic here; in Unity a new camera starts as perspective.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        private int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => PixelHeight == 0 ? 1f : (float)PixelWidth / PixelHeight;

        public void Render()
        {
        }

        /// <summary>Half the view's height, in world units, at the given distance in front of the camera.</summary>
        private float HalfHeight(float distance)
        {
            return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float half = HalfHeight(local.z);
            if (half == 0f)
                return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (half * aspect) * 0.5f, 0.5f + local.y / half * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float half = HalfHeight(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * half * aspect, (position.y - 0.5f) * 2f * half, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * PixelWidth, position.y * PixelHeight, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z);
        }
    }
}
