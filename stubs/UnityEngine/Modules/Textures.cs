// Stand-in for the engine's textures and sprites: headless images held in memory, drawn nowhere.
using System;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32,
        RGB24,
        RGBA32
    }

    public enum RenderTextureFormat
    {
        ARGB32,
        Depth,
        Default
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>
    /// Pixels are kept row by row from the bottom, in the byte layout of the texture's format.
    /// </summary>
    public class Texture2D : Texture
    {
        private byte[] _data;
        private TextureFormat _format;

        /// <summary>A blank 1x1 texture, as a placeholder asset gets.</summary>
        private Texture2D() : this(1, 1)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // mipChain is ignored and no mip levels are made, whereas Unity allocates a mip chain
            // when it is true; GetPixelData likewise ignores its mipLevel.
            Reset(width, height, textureFormat);
        }

        private int PixelSize => _format == TextureFormat.RGB24 ? 3 : 4;

        private void Reset(int w, int h, TextureFormat textureFormat)
        {
            width = w;
            height = h;
            _format = textureFormat;
            _data = new byte[w * h * PixelSize];
        }

        public NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct
        {
            return new NativeArray<T>(_data);
        }

        internal Color32 GetPixel32(int x, int y)
        {
            // Coordinates outside the texture always clamp to the edge whatever wrapMode says;
            // Unity's GetPixel repeats them when wrapMode is Repeat.
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            int i = (y * width + x) * PixelSize;
            switch (_format)
            {
                case TextureFormat.RGB24:
                    return new Color32(_data[i], _data[i + 1], _data[i + 2], 255);
                case TextureFormat.ARGB32:
                    return new Color32(_data[i + 1], _data[i + 2], _data[i + 3], _data[i]);
                default:
                    return new Color32(_data[i], _data[i + 1], _data[i + 2], _data[i + 3]);
            }
        }

        internal void SetPixel32(int x, int y, Color32 c)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            int i = (y * width + x) * PixelSize;
            switch (_format)
            {
                case TextureFormat.RGB24:
                    _data[i] = c.r; _data[i + 1] = c.g; _data[i + 2] = c.b;
                    break;
                case TextureFormat.ARGB32:
                    _data[i] = c.a; _data[i + 1] = c.r; _data[i + 2] = c.g; _data[i + 3] = c.b;
                    break;
                default:
                    _data[i] = c.r; _data[i + 1] = c.g; _data[i + 2] = c.b; _data[i + 3] = c.a;
                    break;
            }
        }

        internal Color GetPixel(int x, int y)
        {
            Color32 c = GetPixel32(x, y);
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        public void SetPixel(int x, int y, Color color)
        {
            SetPixel32(x, y, ToColor32(color));
        }

        public Color[] GetPixels()
        {
            var colors = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    colors[y * width + x] = GetPixel(x, y);
            return colors;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, width, height, colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        /// <summary>Copies a block of the active render texture (blank when none is active).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture this copies opaque black, unlike Unity, which then
            // reads from the screen.
            RenderTexture rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    Color32 c = rt != null ? rt.GetPixel32((int)source.x + i, (int)source.y + j) : new Color32(0, 0, 0, 255);
                    SetPixel32(destX + i, destY + j, c);
                }
        }

        /// <summary>
        /// Nothing to upload here, since reads use the same bytes SetPixel wrote; in Unity, Apply
        /// sends the changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = GetPixel32(x, y);
                    int i = (y * width + x) * 4;
                    rgba[i] = c.r; rgba[i + 1] = c.g; rgba[i + 2] = c.b; rgba[i + 3] = c.a;
                }
            return ImageCodec.EncodePng(width, height, rgba);
        }

        public byte[] EncodeToJPG()
        {
            var rgb = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = GetPixel32(x, y);
                    int i = (y * width + x) * 3;
                    rgb[i] = c.r; rgb[i + 1] = c.g; rgb[i + 2] = c.b;
                }
            return ImageCodec.EncodeJpg(width, height, rgb);
        }

        /// <summary>Replaces size and pixels with a PNG image; false when the data is no PNG it reads.</summary>
        public bool LoadImage(byte[] data)
        {
            // JPG data gives false here, unlike Unity's LoadImage, which also decodes JPG.
            if (!ImageCodec.TryDecodePng(data, out int w, out int h, out byte[] rgba))
                return false;
            Reset(w, h, TextureFormat.RGBA32);
            Buffer.BlockCopy(rgba, 0, _data, 0, rgba.Length);
            return true;
        }

        internal static Color32 ToColor32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        }
    }

    public struct RenderTextureDescriptor
    {
        public int width;
        public int height;
        public bool useMipMap;
        public int depthBufferBits;
        public RenderTextureFormat colorFormat;
        public UnityEngine.Experimental.Rendering.GraphicsFormat graphicsFormat;
    }

    /// <summary>A render target: its pixels stay blank unless a copy writes them.</summary>
    public class RenderTexture : Texture
    {
        private Color32[] _pixels = new Color32[0];

        private RenderTexture() : this(1, 1, 0)
        {
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            // The depth and format arguments are ignored; pixels are always kept as Color32.
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
        {
            // Each call makes a new texture, whereas Unity reuses released temporaries of a
            // matching size.
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            temp?.Release();
        }

        public bool Create()
        {
            if (_pixels.Length != width * height)
                _pixels = new Color32[width * height];
            return true;
        }

        public void Release()
        {
            _pixels = new Color32[0];
        }

        internal Color32 GetPixel32(int x, int y)
        {
            Create();
            if (x < 0 || y < 0 || x >= width || y >= height)
                return default;
            return _pixels[y * width + x];
        }

        internal void SetPixel32(int x, int y, Color32 c)
        {
            Create();
            if (x >= 0 && y >= 0 && x < width && y < height)
                _pixels[y * width + x] = c;
        }
    }

    public class Sprite : Object
    {
        public Sprite() : this(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f)
        {
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            this.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            this.pixelsPerUnit = pixelsPerUnit;
        }

        /// <param name="pivot">Relative to the rect: (0.5, 0.5) is its centre.</param>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite(texture, rect, pivot, pixelsPerUnit);
        }

        public Texture2D texture { get; }
        public Rect rect { get; }
        /// <summary>
        /// textureRect always equals rect here; in Unity it can differ when the sprite is packed
        /// into an atlas.
        /// </summary>
        public Rect textureRect => rect;
        /// <summary>In pixels from the rect's lower-left corner.</summary>
        public Vector2 pivot { get; }
        public float pixelsPerUnit { get; }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None,
        R8G8B8A8_UNorm,
        R8G8B8A8_SNorm
    }
}
