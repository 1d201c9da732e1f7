// Stand-in for the engine's (Unity's) static services: Time, Input, Debug, PlayerPrefs (kept in a file), Application,
// Screen, SystemInfo, Resources (assets the host registers), GUI (buttons the host clicks by label, text fields it types
// into by the text they show), TouchScreenKeyboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StubEngine;

namespace UnityEngine
{
    public static class Time
    {
        static float frameDelta;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => Engine.inFixed ? fixedDeltaTime : frameDelta;
        public static int frameCount { get; private set; }
        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            frameDelta = dt * timeScale; time += frameDelta;
        }
        internal static void Reset() { time = 0; unscaledTime = 0; frameDelta = 0; timeScale = 1f; frameCount = 0; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Mouse0 = 323 }

    public static class Input
    {
        static bool down;
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        /// <summary>The host's "tap": a press and release within one frame.</summary>
        public static void Tap() { down = true; }
        public static void PressKey(KeyCode k) => keysDown.Add(k);
        public static bool GetMouseButtonDown(int b) => b == 0 && down;
        public static bool GetKeyDown(KeyCode k) => keysDown.Contains(k) || (k == KeyCode.Mouse0 && down);
        internal static void EndFrame() { down = false; keysDown.Clear(); }
    }

    public static class Debug
    {
        /// <summary>Where the game's log goes; the host prints it, tests may silence it.</summary>
        public static TextWriter Out = Console.Out;
        static void Write(string kind, object message)
        {
            try { Out?.WriteLine(kind + (message ?? "Null")); } catch (ObjectDisposedException) { }
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception ex) => Write("Exception: ", ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
    }

    /// <summary>Key-value store kept in a JSON file, like the device's (setting GAME_PREFS, default ./playerprefs.json).
    /// Safe from any thread: the Parse SDK keeps its current user here from its tasks.</summary>
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, object> data;
        static string file;
        /// <summary>Points the store at another file (the host and tests use it); null reads the setting again.</summary>
        public static void UseFile(string path) { lock (gate) { file = path; data = null; } }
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
            lock (gate)
            {
                string dir = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Data, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            }
        }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string def) { lock (gate) return Data.TryGetValue(key, out var v) && v is string s ? s : def; }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int def) { lock (gate) return Data.TryGetValue(key, out var v) && v is int i ? i : def; }
        public static void SetString(string key, string value) { lock (gate) { Data[key] = value ?? ""; Save(); } }
        public static void SetInt(string key, int value) { lock (gate) { Data[key] = value; Save(); } }
        public static bool HasKey(string key) { lock (gate) return Data.ContainsKey(key); }
        public static void DeleteAll() { lock (gate) { Data.Clear(); Save(); } }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath => Path.GetFullPath(".");
        /// <summary>The device's connection: reachable, or none with the setting GAME_OFFLINE=1 (a test may set it).</summary>
        public static NetworkReachability internetReachability { get; set; } =
            Environment.GetEnvironmentVariable("GAME_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int loadedLevel => Engine.ActiveScene.buildIndex;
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
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class SystemInfo
    {
        /// <summary>The device id: setting GAME_DEVICE_ID, else one made from the machine and user names.</summary>
        public static string deviceUniqueIdentifier =>
            Environment.GetEnvironmentVariable("GAME_DEVICE_ID") is string s && s.Length > 0 ? s
            : "dev" + BitConverter.ToString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName)), 0, 6).Replace("-", "").ToLowerInvariant();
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
        public static Object Load(string path) => assets.TryGetValue(path, out var a) ? a : null;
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
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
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
        public static void Label(Rect r, string text) => current.Add(text);
        static string DoTextField(string text)
        {
            current.Add("{" + text + "}");
            if (pendingField != text) return text;
            pendingField = null;
            return pendingText;
        }
        public static string TextField(Rect r, string text) => DoTextField(text);
        public static string TextArea(Rect r, string text) => DoTextField(text);
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    /// <summary>The on-screen keyboard; the host's "type keyboard TEXT" fills the open one and closes it (done).</summary>
    public class TouchScreenKeyboard
    {
        public static TouchScreenKeyboard Current { get; private set; }
        public string text { get; set; } = "";
        public bool done { get; private set; }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type) => Current = new TouchScreenKeyboard { text = text ?? "" };
        public void Submit(string typed) { text = typed; done = true; if (Current == this) Current = null; }
    }
}
