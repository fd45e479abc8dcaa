// Stand-in for the Unity engine's services: Time, Debug, PlayerPrefs, Application, Screen, SystemInfo, Input,
// QualitySettings and the inspector attributes, written for this project from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Advances only by the host's frame steps, so it is not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - LevelLoadTime; } }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal static float LevelLoadTime;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }

        /// <summary>Inside a fixed update deltaTime is the fixed step, as in the engine; the frame's own delta after it.</summary>
        internal static void SetDeltaTime(float delta) { deltaTime = delta; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
    }

    /// <summary>The editor's console: every line is printed, whatever unityLogger.logEnabled holds.</summary>
    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();
        /// <summary>Where the lines go (the console by default); the host may point it elsewhere.</summary>
        public static TextWriter Output = Console.Out;

        private static void Write(string level, object message) { Output.WriteLine(level + (message == null ? "Null" : message.ToString())); }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }
        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", ""); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Assertion failed: ", message); }
        /// <summary>
        /// Always true, where Unity gives false in a release build.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
    }

    /// <summary>Kept in memory and written to a file under persistentDataPath on Save; read back at the first use.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;
        private static string _loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null && _loadedFrom == FilePath) return _values;
                _loadedFrom = FilePath;
                _values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) _values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return _values;
            }
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
        }

        /// <summary>Forgets what is in memory, so that the next use reads the file again (a restart of the player).</summary>
        public static void Reload() { _values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        /// <summary>
        /// Every value is stored as text, so a key set with SetString or SetFloat that parses as an
        /// integer is read back here; Unity keeps the three types apart and returns the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue)
        {
            int v;
            return int.TryParse(GetString(key, null), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }
        public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            float v;
            return float.TryParse(GetString(key, null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Spanish = 34, Unknown = 42 }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class Application
    {
        private static string _root;
        private static readonly HashSet<UserAuthorization> _authorized = new HashSet<UserAuthorization>();

        /// <summary>The project's root: the first folder above the program holding src/Assets.</summary>
        internal static string ProjectRoot
        {
            get
            {
                if (_root != null) return _root;
                string dir = Environment.GetEnvironmentVariable("GAME_ROOT");
                for (string d = dir ?? AppContext.BaseDirectory; d != null && _root == null; d = Path.GetDirectoryName(d))
                    if (Directory.Exists(Path.Combine(d, "src", "Assets"))) _root = d;
                return _root ?? Directory.GetCurrentDirectory();
            }
        }

        public static string persistentDataPath
        {
            get { return Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "game-data"); }
        }
        public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string dataPath { get { return Path.Combine(ProjectRoot, "src", "Assets"); } }
        public static string version { get; set; } = "1.0.0";
        public static string productName { get { return "Moshi Treehouse"; } }
        public static string identifier { get { return "com.example.treehouse"; } }
        /// <summary>
        /// Fixed values, not read from the machine the program runs on as Unity does.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return false; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }

        /// <summary>The addresses the game opened, in order (a browser the host does not have).</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("[Application] OpenURL " + url); }
        public static bool QuitRequested { get; private set; }
        /// <summary>
        /// Only sets QuitRequested and logs; the program keeps running, where Unity closes the
        /// player.
        /// </summary>
        public static void Quit() { QuitRequested = true; Debug.Log("[Application] Quit"); }

        public static event LowMemoryCallback lowMemory;
        public delegate void LowMemoryCallback();
        internal static void ForgetListeners() { lowMemory = null; QuitRequested = false; }

        public static bool HasUserAuthorization(UserAuthorization mode) { return _authorized.Contains(mode); }
        /// <summary>
        /// Grants the mode at once without asking; Unity may show the user a prompt and grant
        /// nothing if it is refused.
        /// </summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            _authorized.Add(mode);
            return AsyncOperation.Completed(new AsyncOperation());
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1024;
        public static int height { get; set; } = 768;
        /// <summary>
        /// Fixed at 160, not the display's own value.
        /// </summary>
        public static float dpi { get { return 160f; } }
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class QualitySettings
    {
        public static int asyncUploadTimeSlice { get; set; }
        public static int asyncUploadBufferSize { get; set; }
        public static bool asyncUploadPersistentBuffer { get; set; }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string deviceModel { get { return "Stand-in device"; } }
        /// <summary>
        /// Fixed values that do not vary by machine.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return "stand-in-device"; } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    /// <summary>The pointer and keys, as the host sets them: a tap is a press this frame and a release a later one.</summary>
    public static class Input
    {
        private static readonly HashSet<int> _held = new HashSet<int>(), _down = new HashSet<int>(), _up = new HashSet<int>();
        private static readonly HashSet<KeyCode> _keysUp = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static bool multiTouchEnabled { get; set; }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetMouseButton(int button) { return _held.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return _down.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return _up.Contains(button); }
        public static bool GetKeyUp(KeyCode key) { return _keysUp.Contains(key); }
        /// <summary>
        /// Always false: the host can set only key releases, not presses; Unity reports the frame a
        /// key goes down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return false; }

        /// <summary>Host API: presses or releases a mouse button for the coming frame.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed) { _held.Add(button); _down.Add(button); }
            else { _held.Remove(button); _up.Add(button); }
        }
        /// <summary>Host API: a key released in the coming frame.</summary>
        public static void ReleaseKey(KeyCode key) { _keysUp.Add(key); }
        internal static void EndFrame() { _down.Clear(); _up.Clear(); _keysUp.Clear(); }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public struct LayerMask
    {
        private static readonly List<string> _layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>The layer's number; a name not yet known gets the next free layer, as if set up in the project's tags and layers.</summary>
        public static int NameToLayer(string layerName)
        {
            int index = _layers.IndexOf(layerName);
            // Unity returns -1 for a name missing from the project's layers.
            if (index >= 0) return index;
            _layers.Add(layerName);
            return _layers.Count - 1;
        }
    }

    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
    public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

    /// <summary>The device's own movie player: it records what it was asked to play and returns at once.</summary>
    public static class Handheld
    {
        public static readonly List<string> PlayedMovies = new List<string>();
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            PlayedMovies.Add(path);
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    /// <summary>
    /// The tooltip text is dropped; Unity keeps it in the public field tooltip.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    /// <summary>
    /// min and max are dropped; Unity's RangeAttribute keeps them in public fields min and max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
}
