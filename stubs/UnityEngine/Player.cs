// Stand-in for the Unity engine's device and input queries (Unity engine): a fixed screen, the input that
// EngineLoop feeds, the machine's own system values.
using System;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public partial struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    /// <summary>Only what EngineLoop feeds reaches this player: a key press, or a tap (a touch and the left
    /// mouse button), each down and up within the one frame it is held for.</summary>
    public static partial class Input
    {
        static KeyCode? key;
        static Touch[] taps = new Touch[0];

        internal static void Feed(KeyCode? pressed, bool tapped)
        {
            key = pressed;
            taps = tapped ? new[] { new Touch { phase = TouchPhase.Ended } } : new Touch[0];
        }

        public static int touchCount { get { return taps.Length; } }
        public static Touch[] touches { get { return (Touch[])taps.Clone(); } }

        public static bool GetKeyUp(KeyCode key) { return Input.key == key; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && taps.Length > 0; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && taps.Length > 0; }
    }

    public sealed partial class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public sealed partial class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static int sleepTimeout { get; set; } = -2;
    }

    public sealed partial class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int maxTextureSize { get { return 8192; } }
    }
}
