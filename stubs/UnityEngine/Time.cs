// Stand-in for the Unity engine: simulated time, Application, Debug and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        private static float _unscaledTime;
        public static float time { get; private set; }
        public static float unscaledTime => _unscaledTime;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            _unscaledTime += step;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            time = 0;
            _unscaledTime = 0;
            deltaTime = 0;
            unscaledDeltaTime = 0;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Save folder: TRIPLEROYALE_SAVE_DIR, default ~/.tripleroyale/save.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("TRIPLEROYALE_SAVE_DIR");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tripleroyale", "save");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Game data folder: TRIPLEROYALE_DATA_DIR, default 008_TripleRoyale/assets found above the program.</summary>
        public static string dataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("TRIPLEROYALE_DATA_DIR");
                if (!string.IsNullOrEmpty(path)) return path;
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "008_TripleRoyale", "assets");
                    if (Directory.Exists(candidate)) return candidate;
                }
                return Path.Combine(AppContext.BaseDirectory, "assets");
            }
        }

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>
        /// Fixed values, where Unity reports the running platform, the project's version and the
        /// live network state.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string version => "1.0.0";
        /// <summary>
        /// Only stored: nothing here paces frames, unlike Unity, which caps the frame rate to this
        /// value.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability => NetworkReachability.NotReachable;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        internal static void ResetEvents()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
        }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            // exitCode is ignored and the process keeps running with only PlayerLoop.QuitRequested
            // set, while Unity closes the player.
            Debug.Log("Application.Quit");
            PlayerLoop.QuitRequested = true;
        }

        /// <summary>No browser here: the address is only logged.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        private sealed class Logger : ILogger
        {
            public bool logEnabled { get; set; } = true;
        }

        private static readonly object Gate = new object();
        public static ILogger unityLogger { get; } = new Logger();

        private static void Write(LogType type, object message)
        {
            if (!unityLogger.logEnabled) return;
            string text = message?.ToString() ?? "Null";
            lock (Gate)
            {
                Console.Out.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            }
            Application.RaiseLog(text, string.Empty, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        /// <summary>
        /// context is dropped, while Unity uses it to tie the message to an object in the Editor.
        /// </summary>
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        public static void Assert(bool condition, object message = null)
        {
            if (!condition) Write(LogType.Assert, message ?? "Assertion failed");
        }
    }

    /// <summary>Key/value store kept as JSON in the save folder (PlayerPrefs.json), written on every change.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null) Reload();
                return _values;
            }
        }

        internal static void Reload()
        {
            lock (Gate)
            {
                _values = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();
            }
        }

        private static void Set(string key, object value)
        {
            // Every change, DeleteKey included, rewrites the whole file at once, whereas Unity
            // writes to disk only on Save or when the application quits.
            lock (Gate)
            {
                Values[key] = value;
                Save();
            }
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out object v) && !(v is string) ? Convert.ToInt32(v) : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out object v) && !(v is string) ? Convert.ToSingle(v) : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            lock (Gate)
            {
                if (Values.Remove(key)) Save();
            }
        }

        public static void Save()
        {
            lock (Gate)
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
            }
        }
    }
}
