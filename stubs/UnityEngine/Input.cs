// Stand-in of the engine's input: the host sets axes, keys and touches before a frame; a press counts as
// "down" on the first frame it is held.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Escape,
        F,
        R,
        T
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Dictionary<string, float> lastAxes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> lastKeys = new HashSet<KeyCode>();
        static Touch[] currentTouches = new Touch[0];

        /// <summary>Host: holds an axis ("Horizontal", "Vertical") at a value until set again.</summary>
        public static void SetAxis(string name, float value) { axes[name] = value; }

        /// <summary>Host: holds a key down or lets it go.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) keys.Add(key);
            else keys.Remove(key);
        }

        /// <summary>Host: the touches of the next frames.</summary>
        public static void SetTouches(params Touch[] touches) { currentTouches = touches; }

        public static float GetAxisRaw(string name) => axes.TryGetValue(name, out float v) ? v : 0f;

        public static bool GetButtonDown(string name) =>
            GetAxisRaw(name) != 0f && (!lastAxes.TryGetValue(name, out float last) || last == 0f);

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !lastKeys.Contains(key);
        public static int touchCount => currentTouches.Length;
        public static Touch[] touches => (Touch[])currentTouches.Clone();

        internal static void EndFrame()
        {
            lastAxes.Clear();
            foreach (var pair in axes) lastAxes[pair.Key] = pair.Value;
            lastKeys.Clear();
            lastKeys.UnionWith(keys);
        }

        internal static void Reset()
        {
            axes.Clear();
            keys.Clear();
            currentTouches = new Touch[0];
            EndFrame();
        }
    }
}
