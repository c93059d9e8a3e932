// Stand-in for the Unity engine's static services (Time, Input, KeyCode, PlayerPrefs, Application,
// Screen, AudioListener, QualitySettings, Debug, Resources): in-memory values that the host and the
// loop in Engine.cs set; Debug writes to the console.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static float levelLoadTime;

        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeSinceLevelLoad => time - levelLoadTime;

        internal static void SetTime(float now, float delta)
        {
            time = now;
            deltaTime = delta;
        }

        internal static void LevelLoaded() => levelLoadTime = time;

        internal static void Reset()
        {
            time = deltaTime = fixedTime = levelLoadTime = 0;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// These members take the values 0 to 13 in this order, unlike Unity's KeyCode, where for
        /// example Escape is 27, so casts to or from int do not match Unity.
        /// </summary>
        None, Escape, Q, G, M, O, T, F12, PageUp, PageDown, LeftShift, RightShift, LeftControl, LeftAlt
    }

    /// <summary>Input as the host sets it: keys held, axes and buttons, the mouse.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), heldBefore = new HashSet<KeyCode>(), heldLast = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static bool mouseDown;

        public static Vector3 mousePosition { get; set; }

        /// <summary>Host: holds or releases a key from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key); else held.Remove(key);
        }

        /// <summary>Host: holds an axis or a button (non-zero is pressed).</summary>
        public static void SetAxis(string name, float value) => axes[name] = value;

        /// <summary>Host: the left mouse button.</summary>
        public static void SetMouseButton(bool down) => mouseDown = down;

        public static bool GetKey(KeyCode key) => heldLast.Contains(key);
        public static bool GetKeyDown(KeyCode key) => heldLast.Contains(key) && !heldBefore.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !heldLast.Contains(key) && heldBefore.Contains(key);
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0;
        public static bool GetButton(string name) => GetAxis(name) != 0;
        /// <summary>
        /// Only the left button (0) is ever pressed here; Unity also reports the right and middle
        /// buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && mouseDown;

        internal static void BeginFrame()
        {
            heldBefore.Clear();
            heldBefore.UnionWith(heldLast);
            heldLast.Clear();
            heldLast.UnionWith(held);
        }

        internal static void Reset()
        {
            held.Clear(); heldBefore.Clear(); heldLast.Clear(); axes.Clear();
            mouseDown = false;
            mousePosition = Vector3.zero;
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Preferences live only in memory and are lost when the process ends, while Unity's
        /// PlayerPrefs are saved to disk.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteAll() => values.Clear();

        /// <summary>Host: the saved preferences, for display.</summary>
        public static IReadOnlyDictionary<string, object> All => values;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; } = true;
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
    }

    public static class QualitySettings
    {
        public static int particleRaycastBudget { get; set; } = 256;
        public static float lodBias { get; set; } = 1;
        public static int globalTextureMipmapLimit { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public static class Resources
    {
        internal static readonly List<(string path, Object asset)> assets = new List<(string, Object)>();

        /// <summary>Host: registers an asset under a Resources folder; a GameObject becomes a prefab.</summary>
        public static void Add(string path, Object asset)
        {
            if (asset is GameObject go) Engine.MakeAsset(go);
            assets.Add((path, asset));
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance) =>
            assets.Where(a => a.path == path && systemTypeInstance.IsInstanceOfType(a.asset)).Select(a => a.asset).ToArray();
    }
}
