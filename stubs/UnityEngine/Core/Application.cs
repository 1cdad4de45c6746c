// Stand-in for the engine's Application, Time, Screen, SystemInfo and Cursor: values the host sets or that stay put.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Chinese,
        ChineseSimplified,
        ChineseTraditional,
        English,
        French,
        German,
        Japanese,
        Korean,
        Polish,
        Portuguese,
        Russian,
        Spanish,
        Turkish,
        Unknown
    }

    public static class Application
    {
        private static string _persistentDataPath;

        /// <summary>Set by the host; defaults to a folder beside the program.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = _persistentDataPath ?? Path.Combine(AppContext.BaseDirectory, "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
            // Unity's persistentDataPath is read-only; this setter also unloads PlayerPrefs and
            // closes the log.
            set
            {
                _persistentDataPath = value;
                PlayerPrefs.Unload();
                Debug.CloseLog();
            }
        }

        public static bool QuitRequested { get; set; }
        /// <summary>
        /// These are fixed here, where Unity reports the project's version and the user's system
        /// language.
        /// </summary>
        public static string version => "1.0.0";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            // Unity closes the player here; this stub only logs and sets QuitRequested.
            Debug.Log("Application.Quit");
            QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }
    }

    public static class Time
    {
        private const float FrameLength = 1f / 60f;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount => EngineLoop.FrameCount;

        internal static void Advance()
        {
            // Each frame counts as exactly 1/60 s, where Unity measures real frame time; at
            // timeScale 0.5, deltaTime is about 0.00833.
            deltaTime = FrameLength * timeScale;
            unscaledTime += FrameLength;
            time += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = 0f;
            time = 0f;
            unscaledTime = 0f;
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0d : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }

        public int refreshRate
        {
            get => (int)Math.Round(refreshRateRatio.value);
            set => refreshRateRatio = new RefreshRate { numerator = (uint)value, denominator = 1 };
        }

        public override string ToString() => $"{width} x {height} @ {refreshRateRatio.value}Hz";
    }

    public static class Screen
    {
        private static readonly Resolution[] _resolutions =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        private static Resolution _current = _resolutions[1];

        public static int width => _current.width;
        public static int height => _current.height;
        public static Resolution currentResolution => _current;
        public static Resolution[] resolutions => (Resolution[])_resolutions.Clone();
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            _current = new Resolution { width = width, height = height, refreshRateRatio = preferredRefreshRate };
            fullScreenMode = fullscreenMode;
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    public static class LayerMask
    {
        private static readonly System.Collections.Generic.List<string> _layers = new System.Collections.Generic.List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", string.Empty, "Water", "UI"
        };

        /// <summary>Layers are numbered as first asked for, after the built-in ones.</summary>
        public static int NameToLayer(string layerName)
        {
            // Unity gives -1 for a name not set up in the project; here an unknown name takes the
            // next number until 32 layers exist.
            int index = _layers.IndexOf(layerName);
            if (index < 0 && _layers.Count < 32)
            {
                _layers.Add(layerName);
                index = _layers.Count - 1;
            }
            return index;
        }
    }
}
