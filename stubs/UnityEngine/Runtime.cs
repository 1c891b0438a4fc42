// Stand-in for the Unity engine: Time, Input fed by the host, Application's level loading, Resources,
// PlayerPrefs kept in a file, Screen, QualitySettings and the yield instructions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static double _time;
        internal static double _unscaledTime;

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get { return (float)_time; } }
        public static float timeScale { get; set; }
        public static int frameCount { get; internal set; }

        static Time() { Reset(); }

        internal static void Reset()
        {
            _time = 0;
            _unscaledTime = 0;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    /// <summary>Keys by Unity name ("w", "space", "mouse 0", "joystick button 1") and axes, as the host feeds them.</summary>
    public static class Input
    {
        static readonly HashSet<string> _held = new HashSet<string>();
        static HashSet<string> _frameHeld = new HashSet<string>();
        static HashSet<string> _previous = new HashSet<string>();
        static HashSet<string> _down = new HashSet<string>();
        internal static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(string name) { return _frameHeld.Contains(name); }
        public static bool GetKeyDown(string name) { return _down.Contains(name); }
        /// <summary>
        /// Only the two mouse buttons are mapped, and other codes use their lowercased enum names,
        /// so for example LeftShift asks for "leftshift" rather than Unity's "left shift".
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(key == KeyCode.Mouse0 ? "mouse 0" : key == KeyCode.Mouse1 ? "mouse 1" : key.ToString().ToLowerInvariant()); }

        /// <summary>
        /// Gives the host's value as it was fed, with no smoothing. An axis that was never fed
        /// reads 0, whereas Unity throws an ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return _axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        internal static void SetKey(string key, bool held)
        {
            if (held)
            {
                _held.Add(key);
            }
            else
            {
                _held.Remove(key);
            }
        }

        /// <summary>Keys read as the host held them when the frame began.</summary>
        internal static void BeginFrame()
        {
            _frameHeld = new HashSet<string>(_held);
            _down = new HashSet<string>(_frameHeld.Except(_previous));
        }

        internal static void EndFrame() { _previous = _frameHeld; }

        internal static void Reset()
        {
            _held.Clear();
            _frameHeld.Clear();
            _previous.Clear();
            _down.Clear();
            _axes.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal System.Collections.IEnumerator _routine;
        internal string _name;
        internal object _waitFor;
        internal double _resumeAt;
        internal int _lastFrame;

        internal bool isDone { get; set; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool _additive;

        public bool isDone { get; internal set; }
    }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }
        public static string loadedLevelName { get; internal set; }

        /// <summary>Loads the scene at the end of the frame, dropping every object not kept by DontDestroyOnLoad.</summary>
        public static void LoadLevel(string name) { Host.QueueLoad(name, false); }
        public static AsyncOperation LoadLevelAsync(string name) { return Host.QueueLoad(name, false); }

        /// <summary>Adds the scene's objects at the end of the frame; loadedLevelName stays.</summary>
        public static void LoadLevelAdditive(string name) { Host.QueueLoad(name, true); }

        /// <summary>No browser here: prints the address.</summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        public static void Quit() { Host.QuitRequested = true; }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>A TextAsset from Resources/NAME.txt beside the program, or a prefab the host registered.</summary>
        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type type)
        {
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
                if (File.Exists(file))
                {
                    return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
                }
            }

            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                return Host.Prefab(path);
            }

            return null;
        }
    }

    /// <summary>Kept in the file PlayerPrefs.txt in the working folder, written on each Set.</summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, string> _values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, string>();
                    if (File.Exists(FileName))
                    {
                        foreach (string line in File.ReadAllLines(FileName))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0)
                            {
                                _values[line.Substring(0, tab)] = line.Substring(tab + 1);
                            }
                        }
                    }
                }

                return _values;
            }
        }

        static string Get(string key, char kind)
        {
            string stored;
            return Values.TryGetValue(key, out stored) && stored.Length > 1 && stored[0] == kind ? stored.Substring(1) : null;
        }

        static void Set(string key, char kind, string value)
        {
            Values[key] = kind + value;
            File.WriteAllLines(FileName, Values.Select(pair => pair.Key + "\t" + pair.Value));
        }

        public static int GetInt(string key, int defaultValue)
        {
            string value = Get(key, 'i');
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string value = Get(key, 'f');
            return value == null ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
        }

        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }

        /// <summary>Forgets what was read, so the next access reads the working folder's file again.</summary>
        internal static void Reset() { _values = null; }
    }

    /// <summary>A plain screen: 1280x720 at start, a fixed list of resolutions; SetResolution keeps what it is given.</summary>
    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool showCursor { get; set; }
        public static bool lockCursor { get; set; }

        public static Resolution[] resolutions
        {
            get
            {
                return new[]
                {
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 },
                    new Resolution { width = 800, height = 600, refreshRate = 60 },
                    new Resolution { width = 1280, height = 720, refreshRate = 60 }
                };
            }
        }

        static Screen() { Reset(); }

        /// <summary>
        /// The fullscreen flag and refresh rate are ignored, whereas Unity applies them to the
        /// display.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset()
        {
            width = 1280;
            height = 720;
            showCursor = true;
            lockCursor = false;
        }
    }

    /// <summary>Keeps the values it is given.</summary>
    public static class QualitySettings
    {
        static int _level;

        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; }
        public static int GetQualityLevel() { return _level; }
        /// <summary>
        /// Stores only the index, so antiAliasing and vSyncCount keep their values. Unity instead
        /// applies the chosen level's settings and honours applyExpensiveChanges.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { _level = index; }

        internal static void Reset()
        {
            _level = 3;
            antiAliasing = 0;
            vSyncCount = 1;
        }
    }

    public static class SystemInfo
    {
        public static bool supportsImageEffects { get { return true; } }
    }
}
