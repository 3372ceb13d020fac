// Stand-in for the Unity engine (not Unity's code): Application, Time, Debug (Player.log), Cursor, Screen, QualitySettings, JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath { get { return Host.DataPath; } }
        public static void Quit() { Host.QuitRequested = true; }
    }

    public static class Time
    {
        internal static double timeD;
        private static double sinceLoad;

        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get { return (float)timeD; } }
        public static float timeSinceLevelLoad { get { return (float)sinceLoad; } internal set { sinceLoad = value; } }
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            deltaTime = step * timeScale;
            timeD += deltaTime;
            sinceLoad += deltaTime;
            frameCount++;
        }

        internal static void Clear()
        {
            timeD = sinceLoad = 0;
            timeScale = 1f;
            deltaTime = 0;
            frameCount = 0;
        }
    }

    // Everything goes to Player.log in persistentDataPath, never to the screen.
    public static class Debug
    {
        private static readonly HashSet<string> opened = new HashSet<string>();

        public static void Log(object message) { Write(Text(message)); }
        public static void LogError(object message) { Write("Error: " + Text(message)); }
        public static void LogException(Exception exception) { Write(exception.ToString()); }

        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        private static readonly object gate = new object();
        private static void Write(string line)
        {
            lock (gate)
            {
                var path = Path.Combine(Host.DataPath, "Player.log");
                if (opened.Add(path) && File.Exists(path))   // a new run starts a new log, as the player does
                    File.Move(path, Path.Combine(Host.DataPath, "Player-prev.log"), true);
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, Windowed = 3 }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// This stub gives a fixed list of three modes, whereas Unity lists the modes the display
        /// supports.
        /// </summary>
        public static Resolution[] resolutions
        {
            get
            {
                return new[]
                {
                    new Resolution { width = 1280, height = 720 },
                    new Resolution { width = 1920, height = 1080 },
                    new Resolution { width = 2560, height = 1440 },
                };
            }
        }

        /// <summary>
        /// This only records the mode and logs the size; unlike Unity, it changes no window, and
        /// this Screen keeps no width or height.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            fullScreenMode = mode;
            Debug.Log("Screen: " + w + " x " + h + " " + mode);
        }
    }

    public static class QualitySettings
    {
        private static int level = 2;
        public static string[] names { get { return new[] { "Low", "Medium", "High" }; } }
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = Mathf.Clamp(index, 0, names.Length - 1);
            Debug.Log("QualitySettings: " + names[level]);
        }
    }

    // Hands on to System.Text.Json over public fields.
    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json here writes public fields and public properties but no private
        /// [SerializeField] fields. Unity's JsonUtility writes serialized fields, private
        /// [SerializeField] ones included, and no properties.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), Options);
        }

        public static T FromJson<T>(string json)
        {
            try { return JsonSerializer.Deserialize<T>(json, Options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            catch (NotSupportedException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
