// Stand-in for Unity's static services: Debug (console output, silenced through
// Debug.unityLogger), Time, Application (real folders; OpenURL and Quit logged), Screen,
// PlayerPrefs (in memory), Resources (what the host registers), Input (fed by the host through
// Engine), and WWW/WWWForm (real HTTP through HttpClient, file:// reads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Debug passes each message through unityLogger's filter, then prints Log-level text to
    /// standard output and warnings, errors and exceptions to standard error with a prefix. Input
    /// takes at most one queued mouse state and one queued touch set on each BeginFrame, and finds
    /// down and up by comparing the new pressed state with the last one. WWW starts its request on
    /// a thread-pool task when it is built, and reads as a null error and empty bytes until that
    /// task completes.
    /// </summary>
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class Logger
    {
        /// <summary>False silences all output.</summary>
        public bool logEnabled = true;
        /// <summary>Shows messages of this type and more severe ones (Log shows all).</summary>
        public LogType filterLogType = LogType.Log;
        public bool IsLogTypeAllowed(LogType t)
        {
            return logEnabled && (t == LogType.Exception || (filterLogType != LogType.Exception && t <= filterLogType));
        }
    }

    public static class Debug
    {
        public static readonly Logger unityLogger = new Logger();
        static void Write(LogType t, object message)
        {
            if (!unityLogger.IsLogTypeAllowed(t)) return;
            string text = message == null ? "Null" : message.ToString();
            if (t == LogType.Log) Console.Out.WriteLine(text);
            else Console.Error.WriteLine((t == LogType.Warning ? "[warning] " : "[error] ") + text);
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum RuntimePlatform { WindowsEditor, OSXEditor, LinuxEditor, WindowsPlayer, OSXPlayer, LinuxPlayer, Android, IPhonePlayer }

    public static class Application
    {
        static string persistent, streaming;
        /// <summary>A real folder (default: PersistentData beside the program), made on first use.</summary>
        public static string persistentDataPath
        {
            get { if (persistent == null) persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData"); return persistent; }
            set { persistent = value; Directory.CreateDirectory(value); }
        }
        /// <summary>A real folder (default: StreamingAssets beside the program).</summary>
        public static string streamingAssetsPath
        {
            get { return streaming ?? Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
            set { streaming = value; }
        }
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside play
        /// mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// A writable field fixed to LinuxPlayer, unlike Unity's read-only property, which reports
        /// the platform actually running.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Only logs the URL, where Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("[browser] would open " + url); }
        /// <summary>
        /// Sets a flag for the host instead of closing the player as Unity does.
        /// </summary>
        public static void Quit() { Debug.Log("[app] quit"); Engine.QuitRequested = true; }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public static class Screen
    {
        /// <summary>Pixels; the host may change them (default 750x1334, the game's design size).</summary>
        public static int width = 750;
        public static int height = 1334;
        static ScreenOrientation orient = ScreenOrientation.Portrait;
        public static ScreenOrientation orientation
        {
            get { return orient; }
            set { if (orient != value) Debug.Log("[screen] orientation " + value); orient = value; }
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        static T Get<T>(string key, T def) { lock (prefs) return prefs.TryGetValue(key, out object v) && v is T t ? t : def; }
        static void Set(string key, object v) { lock (prefs) prefs[key] = v; }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static bool HasKey(string key) { lock (prefs) return prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (prefs) prefs.Remove(key); }
        public static void DeleteAll() { lock (prefs) prefs.Clear(); }
        /// <summary>
        /// Does nothing, and values live only in memory for this run, unlike Unity, which writes
        /// them to disk.
        /// </summary>
        public static void Save() { }
    }

    public static class Resources
    {
        /// <summary>What the host registered under path (Engine.RegisterResource), else null.</summary>
        public static Object Load(string path) { return Engine.LoadResource(path); }
        public static T Load<T>(string path) where T : Object { return Engine.LoadResource(path) as T; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }

    public enum KeyCode { None, Space, UpArrow, DownArrow, RightArrow, LeftArrow }

    /// <summary>Read by the game; fed by the host through Engine.Click/QueueMouse/QueueTouches.</summary>
    public static class Input
    {
        internal static readonly Queue<(Vector3 pos, bool pressed)> mouseQueue = new Queue<(Vector3, bool)>();
        internal static readonly Queue<Touch[]> touchQueue = new Queue<Touch[]>();
        static bool pressed, down, up;
        static Touch[] current = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;

        internal static void Reset()
        {
            mouseQueue.Clear();
            touchQueue.Clear();
            pressed = down = up = false;
            current = new Touch[0];
        }

        internal static void BeginFrame()
        {
            down = up = false;
            if (mouseQueue.Count > 0)
            {
                var m = mouseQueue.Dequeue();
                mousePosition = m.pos;
                down = m.pressed && !pressed;
                up = !m.pressed && pressed;
                pressed = m.pressed;
            }
            current = touchQueue.Count > 0 ? touchQueue.Dequeue() : new Touch[0];
        }

        /// <summary>
        /// Only button 0 is ever reported; Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && pressed; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        public static int touchCount { get { return current.Length; } }
        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static Touch GetTouch(int index) { return current[index]; }
        /// <summary>No keyboard and no axes on this host.</summary>
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }

    /// <summary>Real HTTP GET (or form POST) through HttpClient, file:// read from disk; yield it to wait.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient http = new HttpClient();
        readonly Task task;
        byte[] result;
        string err;
        public string url { get; private set; }

        public WWW(string url) : this(url, (HttpContent)null) { }
        public WWW(string url, WWWForm form) : this(url, new FormUrlEncodedContent(form.fields)) { }
        WWW(string url, HttpContent post)
        {
            this.url = url;
            task = Task.Run(async () =>
            {
                try
                {
                    if (url.StartsWith("file://"))
                    {
                        result = File.ReadAllBytes(new Uri(url).LocalPath);
                        return;
                    }
                    using (HttpResponseMessage r = post == null ? await http.GetAsync(url) : await http.PostAsync(url, post))
                    {
                        result = await r.Content.ReadAsByteArrayAsync();
                        if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                }
                catch (Exception e) { err = e.GetBaseException().Message; }
            });
        }

        public bool isDone { get { return task.IsCompleted; } }
        public override bool keepWaiting { get { return !task.IsCompleted; } }
        public string error { get { return isDone ? err : null; } }
        public byte[] bytes { get { return isDone && result != null ? result : new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture
        {
            get { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); return t; }
        }
    }
}
