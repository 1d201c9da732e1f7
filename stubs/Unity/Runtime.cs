// Stand-in for the engine's (Unity's) static services: Time, Input, Debug, PlayerPrefs (kept in a file), Application,
// Screen, SystemInfo, Resources (assets the host registers), GUI (buttons the host clicks by label, text fields it types
// into by the text they show), TouchScreenKeyboard.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using StubEngine;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float frameDelta;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => Engine.inFixed ? fixedDeltaTime : frameDelta;
        public static float smoothDeltaTime => frameDelta;
        public static float fixedTime => time;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static int frameCount { get; private set; }
        static float levelLoadTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            frameDelta = dt * timeScale; time += frameDelta;
        }
        internal static void OnLevelLoaded() => levelLoadTime = time;
        internal static void Reset() { time = 0; unscaledTime = 0; frameDelta = 0; timeScale = 1f; frameCount = 0; levelLoadTime = 0; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Mouse0 = 323 }

    public struct Touch { public Vector2 position; public TouchPhase phase; public int fingerId; }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public static class Input
    {
        static bool down, held, up;
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        /// <summary>The host's "tap": a press and release within one frame.</summary>
        public static void Tap() { down = true; up = true; }
        public static void PressKey(KeyCode k) => keysDown.Add(k);
        public static bool GetMouseButtonDown(int b) => b == 0 && down;
        public static bool GetMouseButton(int b) => b == 0 && (held || down);
        public static bool GetMouseButtonUp(int b) => b == 0 && up;
        public static bool GetKeyDown(KeyCode k) => keysDown.Contains(k) || (k == KeyCode.Mouse0 && down);
        public static bool GetKey(KeyCode k) => GetKeyDown(k);
        public static bool GetKeyUp(KeyCode k) => false;
        public static bool GetButtonDown(string b) => false;
        public static bool anyKeyDown => down || keysDown.Count > 0;
        public static bool anyKey => anyKeyDown;
        public static int touchCount => 0;
        public static Touch GetTouch(int i) => new Touch();
        internal static void EndFrame() { down = false; up = false; keysDown.Clear(); }
    }

    public static class Debug
    {
        /// <summary>Where the game's log goes; the host prints it, tests may silence it.</summary>
        public static TextWriter Out = Console.Out;
        public static bool isDebugBuild => true;
        static void Write(string kind, object message)
        {
            try { Out?.WriteLine(kind + (message ?? "Null")); } catch (ObjectDisposedException) { }
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
        public static void LogException(Exception ex) => Write("Exception: ", ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawRay(Vector3 a, Vector3 b) { }
        public static void Break() { }
    }

    /// <summary>Key-value store kept in a JSON file, like the device's (setting GAME_PREFS, default ./playerprefs.json).</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string file;
        /// <summary>Points the store at another file (the host and tests use it); null reads the setting again.</summary>
        public static void UseFile(string path) { file = path; data = null; }
        static string FilePath => file ?? (file = Environment.GetEnvironmentVariable("GAME_PREFS") is string s && s.Length > 0 ? s : Path.GetFullPath("playerprefs.json"));
        static Dictionary<string, object> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var p in System.Text.Json.JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
                        data[p.Name] = p.Value.ValueKind == System.Text.Json.JsonValueKind.String ? p.Value.GetString()
                            : p.Value.TryGetInt32(out int i) ? (object)i : (float)p.Value.GetDouble();
                return data;
            }
        }
        public static void Save()
        {
            string dir = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Data, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
        }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string def) => Data.TryGetValue(key, out var v) && v is string s ? s : def;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int def) => Data.TryGetValue(key, out var v) && v is int i ? i : def;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float def) => Data.TryGetValue(key, out var v) && v is float f ? f : def;
        public static void SetString(string key, string value) { Data[key] = value ?? ""; Save(); }
        public static void SetInt(string key, int value) { Data[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Data[key] = value; Save(); }
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key) { Data.Remove(key); Save(); }
        public static void DeleteAll() { Data.Clear(); Save(); }
    }

    public enum RuntimePlatform { Android, IPhonePlayer, LinuxPlayer, WindowsEditor, OSXEditor }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isMobilePlatform => true;
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static string persistentDataPath => Path.GetFullPath(".");
        /// <summary>The device's connection: reachable, or none with the setting GAME_OFFLINE=1 (a test may set it).</summary>
        public static NetworkReachability internetReachability { get; set; } =
            Environment.GetEnvironmentVariable("GAME_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool runInBackground { get; set; }
        public static int loadedLevel => Engine.ActiveScene.buildIndex;
        public static string loadedLevelName => Engine.ActiveScene.name;
        public static void LoadLevel(string name) => Engine.RequestLoad(name);
        public static void LoadLevel(int index) => Engine.RequestLoad(Engine.SceneNameAt(index));
        /// <summary>Opening a page leaves the app and the player comes back: the stand-in logs the address, then at the next
        /// frame sends OnApplicationFocus(false) and (true) to every behaviour.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("[OpenURL] " + url);
            Engine.Post(() => { Engine.SendToAll("OnApplicationFocus", false); Engine.SendToAll("OnApplicationFocus", true); });
        }
        public static void Quit() { Debug.Log("[Application.Quit]"); Engine.Quit(); QuitRequested = true; }
        public static bool QuitRequested { get; set; }
        public static void CaptureScreenshot(string file) { }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi => 160f;
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; }
    }
    public enum ScreenOrientation { Portrait, LandscapeLeft, AutoRotation }
    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class SystemInfo
    {
        /// <summary>The device id: setting GAME_DEVICE_ID, else one made from the machine and user names.</summary>
        public static string deviceUniqueIdentifier =>
            Environment.GetEnvironmentVariable("GAME_DEVICE_ID") is string s && s.Length > 0 ? s
            : "dev" + BitConverter.ToString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName)), 0, 6).Replace("-", "").ToLowerInvariant();
        public static string deviceModel => "stand-in";
        public static string operatingSystem => Environment.OSVersion.ToString();
    }

    public static class Handheld { public static void Vibrate() { } }

    /// <summary>Assets by path, registered by the host (blank placeholder art, prefabs built in code).</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go) Engine.MakeAsset(go);
            if (string.IsNullOrEmpty(asset.name)) asset.name = path.Split('/').Last();
            assets[path] = asset;
        }
        internal static void Clear() => assets.Clear();
        public static IEnumerable<string> Paths => assets.Keys;
        public static Object Load(string path) => assets.TryGetValue(path, out var a) ? a : null;
        public static Object Load(string path, Type t) => Load(path) is Object o && t.IsInstanceOfType(o) ? o : null;
        public static T Load<T>(string path) where T : Object
        {
            var a = Load(path);
            if (a is T t) return t;
            if (a is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
            return null;
        }
        public static T[] LoadAll<T>(string folder) where T : Object
        {
            string prefix = folder.TrimEnd('/') + "/";
            return assets.Where(kv => kv.Key.StartsWith(prefix)).OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Value).OfType<T>().ToArray();
        }
        public static Object[] LoadAll(string folder) => LoadAll<Object>(folder);
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        public static void UnloadAsset(Object o) { }
    }

    /// <summary>
    /// Immediate-mode GUI: labels, buttons ("[label]") and text fields ("{text}") drawn in OnGUI are recorded; the host
    /// clicks a button by its label and types into the first text field showing a given text.
    /// </summary>
    public static class GUI
    {
        static string pendingClick, pendingField, pendingText;
        public static readonly List<string> Drawn = new List<string>();
        static readonly List<string> current = new List<string>();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static GUISkin skin { get; set; } = new GUISkin();
        public static void Click(string label) => pendingClick = label;
        public static void Type(string field, string text) { pendingField = field; pendingText = text; }
        internal static void BeginFrame() => current.Clear();
        internal static void EndFrame() { Drawn.Clear(); Drawn.AddRange(current); }
        internal static bool DoButton(string text)
        {
            current.Add("[" + text + "]");
            if (pendingClick != null && pendingClick == text) { pendingClick = null; return true; }
            return false;
        }
        public static bool Button(Rect r, string text) => DoButton(text);
        public static bool Button(Rect r, string text, GUIStyle s) => DoButton(text);
        public static void Label(Rect r, string text) => current.Add(text);
        public static void Label(Rect r, string text, GUIStyle s) => current.Add(text);
        public static void Box(Rect r, string text) => current.Add(text);
        static string DoTextField(string text)
        {
            current.Add("{" + text + "}");
            if (pendingField != text) return text;
            pendingField = null;
            return pendingText;
        }
        public static string TextField(Rect r, string text) => DoTextField(text);
        public static string TextField(Rect r, string text, int max) => DoTextField(text);
        public static string TextArea(Rect r, string text) => DoTextField(text);
        public static bool Toggle(Rect r, bool v, string text) => DoButton(text) ? !v : v;
        public static void DrawTexture(Rect r, Texture t) { }
    }
    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] o) => GUI.DoButton(text);
        public static void Label(string text, params GUILayoutOption[] o) => GUI.Label(default, text);
        public static string TextField(string text, params GUILayoutOption[] o) => GUI.TextField(default, text);
        public static void BeginArea(Rect r) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] o) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] o) { }
        public static void EndVertical() { }
        public static void Space(float f) { }
        public static GUILayoutOption Width(float w) => new GUILayoutOption();
        public static GUILayoutOption Height(float h) => new GUILayoutOption();
    }
    public sealed class GUILayoutOption { }
    public class GUIStyle { public int fontSize; public Color normalTextColor; public GUIStyle() { } public GUIStyle(GUIStyle o) { } }
    public class GUISkin { public GUIStyle label = new GUIStyle(); public GUIStyle button = new GUIStyle(); public GUIStyle textField = new GUIStyle(); public GUIStyle box = new GUIStyle(); }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    /// <summary>The on-screen keyboard; the host's "type keyboard TEXT" fills the open one and closes it (done).</summary>
    public class TouchScreenKeyboard
    {
        public static TouchScreenKeyboard Current { get; private set; }
        public string text { get; set; } = "";
        public bool done { get; private set; }
        public bool active { get; set; } = true;
        public static TouchScreenKeyboard Open(string text) => Open(text, TouchScreenKeyboardType.Default);
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type) => Current = new TouchScreenKeyboard { text = text ?? "" };
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection) => Open(text, type);
        public void Submit(string typed) { text = typed; done = true; active = false; if (Current == this) Current = null; }
        public static bool hideInput { get; set; }
    }
}
