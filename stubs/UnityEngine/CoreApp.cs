// Stand-in for the Unity engine (UnityEngine): Application, Screen, Input, PlayerPrefs, Debug, SystemInfo,
// Handheld, the enums and the attributes that src/ uses. Written from the callers in src/. Paths are folders on
// this machine; Screen and Input are set by the host and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum SystemLanguage
    {
        Czech = 6, Danish = 7, English = 10, French = 14, German = 15, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Norwegian = 25, Portuguese = 28, Russian = 30, Spanish = 34, Swedish = 35, Thai = 36,
        Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }
    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3, Landscape = 3 }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode
    {
        None = 0, Escape = 27, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Print = 316, Menu = 319,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333
    }
    public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

    public static class Application
    {
        static string dataRoot;
        // The device's data folder on this machine; the host and the tests point it where they like.
        public static string DataRoot
        {
            get { return dataRoot ?? (dataRoot = Path.Combine(Path.GetTempPath(), "failybrakes-device")); }
            set { dataRoot = value; }
        }
        static string Folder(string name) { string p = Path.Combine(DataRoot, name); Directory.CreateDirectory(p); return p; }

        public static string persistentDataPath { get { return Folder("files"); } }
        public static string temporaryCachePath { get { return Folder("cache"); } }
        public static string dataPath { get { return Resources.AssetsPath; } }
        public static string streamingAssetsPath { get { return Path.Combine(Resources.AssetsPath, "StreamingAssets"); } }
        public static string identifier { get; set; } = "com.failybrakes.game";
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Faily Brakes";
        /// <summary>
        /// Always Android here, whatever machine runs it; Unity reports the platform the player
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get; set; } = CultureLanguage();
        // The device's language is this machine's culture, as AndroidDevice's locale is (none: English).
        internal static SystemLanguage CultureLanguage()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            if (string.IsNullOrEmpty(culture.Name)) return SystemLanguage.English;
            if (culture.TwoLetterISOLanguageName == "zh")
                return culture.Name.Split('-').Any(p => p == "Hant" || p == "TW" || p == "HK" || p == "MO") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
            string language = new CultureInfo(culture.TwoLetterISOLanguageName).EnglishName.Split(' ')[0];
            return Enum.TryParse(language, out SystemLanguage value) ? value : SystemLanguage.Unknown;
        }
        /// <summary>
        /// Always true here; in Unity it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        // Unity can only check that the build is genuine where the store says so; this machine has no store.
        public static bool genuineCheckAvailable { get { return false; } }
        public static bool genuine { get { return false; } }

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        // The advertising id comes from Google Play services, which this device does not have.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) { return false; }

        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// The URL is only recorded in OpenedUrls and printed, and nothing is opened; Unity hands
        /// it to the device's browser or to the app that handles it.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Console.WriteLine("[Application.OpenURL] " + url); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 320f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    // Input: what the device reports, set by the host and the tests (touches, keys, mouse buttons, axes, tilt).
    public static class Input
    {
        public static readonly List<Touch> Touches = new List<Touch>();
        public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> KeysUp = new HashSet<KeyCode>();
        public static readonly HashSet<int> MouseDown = new HashSet<int>();
        public static readonly HashSet<int> MouseUp = new HashSet<int>();
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static string[] JoystickNames = new string[0];

        public static Touch[] touches { get { return Touches.ToArray(); } }
        public static int touchCount { get { return Touches.Count; } }
        public static Touch GetTouch(int index) { return Touches[index]; }
        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; } = new Vector3(0f, 0f, -1f);
        public static bool GetKey(KeyCode key) { return KeysHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return KeysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return KeysUp.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return MouseDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return MouseUp.Contains(button); }
        public static float GetAxis(string axisName) { return Axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static string[] GetJoystickNames() { return JoystickNames; }
    }

    // PlayerPrefs: kept in a JSON file in the device's data folder, written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints;
        static string loadedFrom;
        static string FilePath { get { return Path.Combine(Application.DataRoot, "playerprefs.json"); } }
        static Dictionary<string, int> Ints
        {
            get
            {
                if (ints == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    ints = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(FilePath)) : new Dictionary<string, int>();
                }
                return ints;
            }
        }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Ints.TryGetValue(key, out int v) ? v : defaultValue; }
        /// <summary>
        /// Each SetInt writes the whole file at once, whereas Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Ints[key] = value; Save(); }
        public static bool HasKey(string key) { return Ints.ContainsKey(key); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.DataRoot);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Ints));
        }
    }

    public static class Debug
    {
        public static readonly List<string> Logged = new List<string>();
        static void Print(string kind, object message)
        {
            string line = kind + message;
            lock (Logged) Logged.Add(line);
            Console.WriteLine(line);
        }
        public static void Log(object message) { Print("", message); }
        /// <summary>
        /// The context object is dropped here and in the other context overloads; in Unity it marks
        /// which object the console entry belongs to.
        /// </summary>
        public static void Log(object message, Object context) { Print("", message); }
        public static void LogFormat(string format, params object[] args) { Print("", string.Format(format, args)); }
        public static void LogWarning(object message) { Print("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Print("Warning: ", message); }
        public static void LogError(object message) { Print("Error: ", message); }
        public static void LogError(object message, Object context) { Print("Error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Print("Error: ", string.Format(format, args)); }
        public static void LogException(Exception exception) { Print("Exception: ", exception); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The figure is the memory the .NET runtime reports as available to its garbage collector,
        /// in MB, not the device's RAM that Unity reports.
        /// </summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }

    // Handheld: the device's activity indicator, recorded.
    public static class Handheld
    {
        public static bool ActivityIndicatorShown { get; private set; }
        /// <summary>
        /// Empty body: the style is not kept, unlike Unity, which uses it for the indicator that
        /// the next StartActivityIndicator shows.
        /// </summary>
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { ActivityIndicatorShown = true; }
        public static void StopActivityIndicator() { ActivityIndicatorShown = false; }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    /// <summary>
    /// These constructors drop their arguments; Unity's TooltipAttribute and RangeAttribute keep
    /// them in public fields (tooltip; min and max).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { oldNameValue = oldName; }
        public string oldNameValue;
    }
}
