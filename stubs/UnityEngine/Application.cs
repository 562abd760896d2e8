// Stand-in for UnityEngine (Unity 3.5/4.0): Application, Resources, Time, PlayerPrefs, Debug, Screen, SystemInfo, QualitySettings, Profiler; see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static LogCallback logCallback;

        public static int loadedLevel { get; internal set; } = -1;
        public static string loadedLevelName { get; internal set; } = "";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isWebPlayer => false;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string absoluteURL => "";
        public static string srcValue => "";
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static void LoadLevel(int index) => Host.QueueLoad(index, false, null);
        public static void LoadLevelAdditive(int index) => Host.QueueLoad(index, true, null);
        public static AsyncOperation LoadLevelAsync(int index) { var op = new AsyncOperation(); Host.QueueLoad(index, false, op); return op; }
        public static AsyncOperation LoadLevelAdditiveAsync(int index) { var op = new AsyncOperation(); Host.QueueLoad(index, true, op); return op; }
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => Host.levels.ContainsKey(levelIndex);
        public static float GetStreamProgressForLevel(int levelIndex) => CanStreamedLevelBeLoaded(levelIndex) ? 1f : 0f;
        public static void Quit() { Host.quit = true; }
        /// <summary>
        /// Only writes the script to the log; Unity's web player runs it in the hosting page.
        /// </summary>
        public static void ExternalEval(string script) { Debug.Log("Application.ExternalEval: " + script); }
        /// <summary>
        /// Only logs the URL; Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
    }

    public static class Resources
    {
        public static Object Load(string path) => Host.prefabs.TryGetValue(path, out var o) ? o : null;
        public static Object Load(string path, Type systemTypeInstance) { var o = Load(path); return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null; }
        public static Object[] FindObjectsOfTypeAll(Type type) => Host.Typed(type, Host.all.Where(o => !o.destroyed && type.IsInstanceOfType(o)).ToList());
        /// <summary>
        /// Does nothing here, whereas Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }

    // A virtual clock: each frame advances 1/20 s times timeScale, so runs repeat exactly.
    public static class Time
    {
        internal const float step = 0.05f;
        internal static double now, real, levelStart;
        public static float deltaTime { get; private set; }
        public static float time => (float)now;
        public static float timeSinceLevelLoad => (float)(now - levelStart);
        public static float realtimeSinceStartup => (float)real;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = step * timeScale;
            now += deltaTime;
            // realtimeSinceStartup moves a fixed 0.05 s a frame, unscaled by timeScale, instead of
            // following the wall clock as in Unity.
            real += step;
        }
    }

    // Kept in DATA_DIR/PlayerPrefs.txt: a line per key, "type<TAB>key<TAB>value" (i, f or s), with \\ \t \n \r escaped.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetString(string key, string value) { values[key] = value ?? ""; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void DeleteKey(string key) { values.Remove(key); }

        public static void Save()
        {
            // Until the host has called Load with the data folder there is no file, so Save writes
            // nothing; Unity always writes to its own store.
            if (file == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var sb = new StringBuilder();
            foreach (var kv in values.OrderBy(kv => kv.Key, StringComparer.Ordinal))
            {
                string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(t).Append('\t').Append(Esc(kv.Key)).Append('\t').Append(Esc(v)).Append('\n');
            }
            File.WriteAllText(file, sb.ToString());
        }

        internal static void Load(string dataDir)
        {
            file = Path.GetFullPath(Path.Combine(dataDir, "PlayerPrefs.txt"));
            values.Clear();
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                string key = Unesc(p[1]), v = Unesc(p[2]);
                values[key] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
            }
        }

        static string Esc(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unesc(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) { c = s[++i]; c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c; }
                b.Append(c);
            }
            return b.ToString();
        }
    }

    // All text goes to standard error, and to the handler given to Application.RegisterLogCallback.
    public static class Debug
    {
        static bool inCallback;
        public static bool isDebugBuild => false;
        public static void Log(object message) => Write(LogType.Log, message, "");
        public static void Log(object message, Object context) => Write(LogType.Log, message, "");
        public static void LogWarning(object message) => Write(LogType.Warning, message, "");
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, "");
        public static void LogError(object message) => Write(LogType.Error, message, "");
        public static void LogError(object message, Object context) => Write(LogType.Error, message, "");
        public static void Break() { }
        internal static void Exception(System.Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : "Error: ";
            Console.Error.WriteLine(prefix + text + (stackTrace.Length > 0 ? "\n" + stackTrace : ""));
            if (Application.logCallback == null || inCallback) return;
            inCallback = true;
            try { Application.logCallback(text, stackTrace, type); }
            catch (System.Exception e) { Console.Error.WriteLine("Error: " + e); }
            finally { inCallback = false; }
        }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = -2;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>
        /// A fixed list with 60 Hz each, not the display's supported modes as Unity reports them.
        /// </summary>
        public static Resolution[] resolutions => new[] { R(640, 480), R(800, 600), R(1024, 768), R(1280, 720), R(1280, 1024), R(1920, 1080) };
        static Resolution R(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60 };
        /// <summary>
        /// The new size shows in width and height at once; Unity applies a resolution change only
        /// when the current frame is finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
        /// <summary>
        /// The preferred refresh rate is ignored; currentResolution still reports 60.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "stand-in-device";
        public static string deviceModel => "Stand-in";
        public static string operatingSystem => "Stand-in OS";
        public static int graphicsPixelFillrate => -1;
    }

    public enum QualityLevel { Fastest = 0, Fast = 1, Simple = 2, Good = 3, Beautiful = 4, Fantastic = 5 }

    public static class QualitySettings
    {
        static int level = 3;
        public static string[] names => new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) { level = Math.Max(0, Math.Min(5, index)); }
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
    }

    public static class Profiler
    {
        public static int GetRuntimeMemorySize(Object o) => 0;
    }
}
