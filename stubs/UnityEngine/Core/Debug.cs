// Stand-in for the engine's Debug and PlayerPrefs: log lines to standard output and error and to Player.log, prefs kept in a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object _logLock = new object();
        private static StreamWriter _logFile;

        public static void Log(object message) => Write(Console.Out, Text(message));
        public static void LogWarning(object message) => Write(Console.Out, "Warning: " + Text(message));
        public static void LogError(object message) => Write(Console.Error, "Error: " + Text(message));
        public static void LogException(Exception exception) => Write(Console.Error, "Exception: " + exception);

        /// <summary>
        /// The body is empty, so nothing is drawn; Unity draws the line in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        private static string Text(object message) => message?.ToString() ?? "Null";

        /// <summary>
        /// Each run logs to Player.log in persistentDataPath, opened at its first line; the log of
        /// the run before is kept as Player-prev.log.
        /// </summary>
        private static void Write(TextWriter console, string line)
        {
            console.WriteLine(line);
            lock (_logLock)
            {
                if (_logFile == null)
                {
                    string path = Path.Combine(Application.persistentDataPath, "Player.log");
                    if (File.Exists(path))
                    {
                        File.Move(path, Path.Combine(Application.persistentDataPath, "Player-prev.log"), true);
                    }
                    _logFile = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { AutoFlush = true };
                }
                _logFile.WriteLine(line);
            }
        }

        /// <summary>Ends this run's log; the next line starts a new run's log (in the folder set then).</summary>
        internal static void CloseLog()
        {
            lock (_logLock)
            {
                _logFile?.Dispose();
                _logFile = null;
            }
        }
    }

    /// <summary>Kept in memory and written by Save to PlayerPrefs.txt under persistentDataPath, one "type key value" line each.</summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";

        private static Dictionary<string, object> _values;

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, object>();
                    string path = Path.Combine(Application.persistentDataPath, FileName);
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length == 3)
                            {
                                _values[Unescape(parts[1])] = Parse(parts[0], Unescape(parts[2]));
                            }
                        }
                    }
                }
                return _values;
            }
        }

        private static object Parse(string type, string text)
        {
            switch (type)
            {
                case "int":
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case "float":
                    return float.Parse(text, CultureInfo.InvariantCulture);
                default:
                    return text;
            }
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    i++;
                    sb.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i]);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? string.Empty;

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) => Values.Remove(key);

        /// <summary>
        /// Values reach the file only through Save; Unity also writes PlayerPrefs to disk by itself
        /// when the application quits.
        /// </summary>
        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string type = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
                string text = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(text)).Append('\n');
            }
            File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), sb.ToString());
        }

        /// <summary>Drops the values held in memory (unsaved ones are lost), so the file is read again.</summary>
        internal static void Unload()
        {
            _values = null;
        }
    }
}
