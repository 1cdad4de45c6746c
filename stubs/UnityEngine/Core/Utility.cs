// Stand-in for the engine's RectTransformUtility, ColorUtility and Windows.CrashReporting.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>Headless, screen space is the canvas' world space (as for an overlay canvas), whatever the camera.</summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Always returns true, unlike Unity, which returns false when the ray from the camera
            // through the point misses the rect's plane.
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local);
            return rect.rect.Contains(local);
        }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}";
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
        }

        /// <summary>Reads #RGB, #RGBA, #RRGGBB, #RRGGBBAA, or a basic colour name.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.black;
            if (string.IsNullOrEmpty(htmlString))
            {
                return false;
            }
            if (!htmlString.StartsWith("#", StringComparison.Ordinal))
            {
                // Only these seven names are known. Others, such as blue, give false here, where
                // Unity accepts them.
                switch (htmlString.ToLowerInvariant())
                {
                    case "white": color = Color.white; return true;
                    case "black": color = Color.black; return true;
                    case "red": color = Color.red; return true;
                    case "green": color = Color.green; return true;
                    case "yellow": color = Color.yellow; return true;
                    case "cyan": color = Color.cyan; return true;
                    case "magenta": color = Color.magenta; return true;
                    default: return false;
                }
            }
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                string wide = string.Empty;
                foreach (char ch in hex)
                {
                    wide += new string(ch, 2);
                }
                hex = wide;
            }
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            {
                return false;
            }
            if (hex.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }
            color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }
    }
}

namespace UnityEngine.Windows
{
    public static class CrashReporting
    {
        public static string crashReportFolder => Path.Combine(Application.persistentDataPath, "Crashes");
    }
}
