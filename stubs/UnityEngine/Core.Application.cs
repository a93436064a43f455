// Stand-in for Unity's Application, Debug, Input, Screen, SystemInfo, PlayerPrefs, LayerMask and
// attributes, written for this project; not Unity's code. There is no device: the host moves the
// pointer and presses and releases it (PlayerLoop drives Input); PlayerPrefs live in a file under
// Application.persistentDataPath, which the environment variable GAME_DATA_PATH sets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown, Hungarian = Hugarian
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static LogCallback logCallback;
        static string dataPath_;

        public static string loadedLevelName { get; internal set; }
        /// <summary>
        /// Only a level named "Level" gives 1 and every other name gives 0, unlike Unity, where
        /// this is the level's build index.
        /// </summary>
        public static int loadedLevel { get { return loadedLevelName == "Level" ? 1 : 0; } }
        /// <summary>
        /// A settable field that stays at local network unless code changes it, unlike Unity, where
        /// this reports the device's connection.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>GAME_LANGUAGE (a SystemLanguage name), else English.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                SystemLanguage l;
                return Enum.TryParse(Environment.GetEnvironmentVariable("GAME_LANGUAGE") ?? "", out l) ? l : SystemLanguage.English;
            }
        }

        /// <summary>GAME_DATA_PATH, else a folder under the user's local data.</summary>
        public static string persistentDataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                var path = !string.IsNullOrEmpty(env) ? env
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "towerdefence");
                if (path != dataPath_) { Directory.CreateDirectory(path); dataPath_ = path; }
                return path;
            }
        }

        public static void LoadLevel(string name) { PlayerLoop.RequestLevel(name); }

        public static void Quit() { PlayerLoop.QuitRequested = true; }

        /// <summary>
        /// Only logs the address and opens no browser, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
    }

    public static class Debug
    {
        static void Write(object message, LogType type, string stack = "")
        {
            var text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            var cb = Application.logCallback;
            // Only LogException passes a stack trace; other messages give the callback an empty
            // one, unlike Unity, which passes the caller's trace.
            if (cb != null) cb(text, stack, type);
        }

        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception exception) { Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? ""); }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Menu = 319, Mouse0 = 323, Mouse1 = 324 }

    /// <summary>The pointer (mouse button 0 and one touch, as on a phone) and keys, set by the host.</summary>
    public static class Input
    {
        static Vector2 pointer, lastPointer, pendingPointer;
        static bool held, down, up, pendingPress, pendingRelease, pendingMove;
        static readonly HashSet<string> keysUp = new HashSet<string>(), keysHeld = new HashSet<string>(), pendingKeys = new HashSet<string>();

        /// <summary>Host: moves the pointer and presses it in the next frame.</summary>
        public static void Press(Vector2 screenPoint) { pendingPointer = screenPoint; pendingPress = true; }
        /// <summary>Host: moves the held pointer in the next frame.</summary>
        public static void Move(Vector2 screenPoint) { pendingPointer = screenPoint; pendingMove = true; }
        /// <summary>Host: releases the pointer in the next frame.</summary>
        public static void Release() { pendingRelease = true; }
        /// <summary>Host: a key (a KeyCode name) or virtual button is held in the next frame and goes up in the one after.</summary>
        public static void Key(string name) { pendingKeys.Add(name); }

        internal static void Reset()
        {
            held = down = up = pendingPress = pendingRelease = pendingMove = false;
            keysUp.Clear(); keysHeld.Clear(); pendingKeys.Clear();
        }

        internal static void BeginFrame()
        {
            lastPointer = pointer;
            down = up = false;
            keysUp.Clear();
            keysUp.UnionWith(keysHeld);
            keysHeld.Clear();
            keysHeld.UnionWith(pendingKeys);
            pendingKeys.Clear();
            if (pendingPress)
            {
                pointer = lastPointer = pendingPointer;
                down = held = true;
                pendingPress = false;
            }
            else if (pendingMove)
            {
                pointer = pendingPointer;
                pendingMove = false;
            }
            else if (pendingRelease && held)
            {
                up = true;
                held = false;
                pendingRelease = false;
            }
        }

        public static Vector3 mousePosition { get { return pointer; } }
        /// <summary>
        /// Only button 0 exists here; other buttons always read false, unlike Unity.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        public static int touchCount { get { return held || up ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            if (index >= touchCount) throw new ArgumentException("Index out of bounds.");
            // tapCount is always 1, unlike Unity, which counts quick successive taps.
            return new Touch
            {
                position = pointer, deltaPosition = pointer - lastPointer, deltaTime = Time.deltaTime, tapCount = 1,
                phase = down ? TouchPhase.Began : up ? TouchPhase.Ended : pointer == lastPointer ? TouchPhase.Stationary : TouchPhase.Moved
            };
        }

        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key.ToString()); }
        public static bool GetButton(string buttonName) { return keysHeld.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return keysUp.Contains(buttonName); }
        /// <summary>
        /// Always 0 for every axis, unlike Unity, which reads the configured input axes.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed size unless code sets these fields, unlike Unity, which reports the real window.
        /// </summary>
        public static int width = 1024;
        public static int height = 768;
        /// <summary>
        /// Only stored, with no effect, unlike Unity, where it controls screen dimming on handheld
        /// devices.
        /// </summary>
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
    }

    public static class SystemInfo
    {
        /// <summary>A stable id of this machine.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var sha = SHA1.Create())
                    return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)).Select(b => b.ToString("x2")));
            }
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                var path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = new Dictionary<string, string>();
                    loadedFrom = path;
                    if (File.Exists(path))
                        foreach (var line in File.ReadAllLines(path))
                        {
                            var i = line.IndexOf('\t');
                            if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                        }
                }
                return values;
            }
        }

        /// <summary>
        /// Each change rewrites the whole file at once, unlike Unity, which writes prefs on quit or
        /// on Save.
        /// </summary>
        static void Put(string key, string value) { Values[key] = value; Save(); }

        public static void SetInt(string key, int value) { Put(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Put(key, value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string s; int v;
            return Values.TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string s;
            return Values.TryGetValue(key, out s) ? s : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value ?? "")));
        }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
        };

        public int value;

        /// <summary>A layer the project names gets the next free number, as a layer set up in the editor.</summary>
        public static int NameToLayer(string layerName)
        {
            var i = names.IndexOf(layerName);
            if (i >= 0) return i;
            // An unknown name is added instead of giving -1, as Unity does for a layer not set up
            // in the editor; -1 comes only once 32 names are used.
            if (names.Count >= 32) return -1;
            names.Add(layerName);
            return names.Count - 1;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Takes one type only, unlike Unity's attribute, which also has two- and three-type
        /// constructors.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
