// Stand-in for the engine's materials, shaders, meshes and drawing calls: values are kept, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> _globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id))
            {
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }

        public static void SetGlobalFloat(int nameID, float value) => _globals[nameID] = value;
        public static void SetGlobalColor(int nameID, Color value) => _globals[nameID] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => _globals[nameID] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => _globals[nameID] = value;
    }

    /// <summary>Holds the shader, its property values and keywords (in lists, so that Instantiate copies them).</summary>
    public class Material : Object
    {
        private struct Property
        {
            public int Id;
            public object Value;
        }

        private readonly List<Property> _properties;
        private readonly List<string> _keywords;

        private Material() : this((Shader)null)
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            _properties = new List<Property>();
            _keywords = new List<string>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            _properties = new List<Property>(source._properties);
            _keywords = new List<string>(source._keywords);
        }

        public Shader shader { get; set; }

        private void Set(int nameID, object value)
        {
            _properties.RemoveAll(p => p.Id == nameID);
            _properties.Add(new Property { Id = nameID, Value = value });
        }

        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public void SetInt(int nameID, int value) => Set(nameID, value);
        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);
        public void SetTexture(int nameID, Texture value) => Set(nameID, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

        public void EnableKeyword(string keyword)
        {
            if (!_keywords.Contains(keyword))
                _keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These getters return the stored array itself, so writing into it changes the mesh;
        /// Unity's getters return a copy.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class Font : Object
    {
    }

    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        /// <summary>Copies the source pixels into the target; the material's shader is not run.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            // Pixels are copied at matching coordinates without scaling, unlike Unity, which
            // stretches the source over the whole target. Parts beyond a smaller Texture2D come
            // out as zero.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.SetPixel32(x, y, ReadPixel(source, x, y));
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src.width != dst.width || src.height != dst.height)
                throw new ArgumentException("CopyTexture needs textures of the same size");
            for (int y = 0; y < src.height; y++)
                for (int x = 0; x < src.width; x++)
                {
                    Color32 c = ReadPixel(src, x, y);
                    if (dst is Texture2D t2)
                        t2.SetPixel32(x, y, c);
                    else if (dst is RenderTexture rt)
                        rt.SetPixel32(x, y, c);
                }
        }

        private static Color32 ReadPixel(Texture source, int x, int y)
        {
            if (source is Texture2D t2 && x < t2.width && y < t2.height)
                return t2.GetPixel32(x, y);
            if (source is RenderTexture rt)
                return rt.GetPixel32(x, y);
            return default;
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public static class DynamicGI
    {
        public static void UpdateEnvironment()
        {
        }
    }

    public static class GL
    {
        /// <summary>Fills the active render texture with the colour; depth is not kept.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture rt = RenderTexture.active;
            if (!clearColor || rt == null)
                return;
            Color32 c = Texture2D.ToColor32(backgroundColor);
            for (int y = 0; y < rt.height; y++)
                for (int x = 0; x < rt.width; x++)
                    rt.SetPixel32(x, y, c);
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Nothing is drawn, so the capture is a black image of the screen's size.</summary>
        public static Texture2D CaptureScreenshotAsTexture()
        {
            var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
            for (int y = 0; y < texture.height; y++)
                for (int x = 0; x < texture.width; x++)
                    texture.SetPixel32(x, y, new Color32(0, 0, 0, 255));
            return texture;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
