// Stand-in for UnityEngine.Debug (Unity engine): log lines go to the console as the player log would hold them;
// drawing calls draw nothing.
using System;

namespace UnityEngine
{
    public static partial class Debug
    {
        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogFormat(string format, params object[] args) { Write("Log", string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write("Log", string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception", exception); }
        /// <summary>
        /// Unity pauses the editor here; this stub only writes a log line.
        /// </summary>
        public static void Break() { Write("Log", "Debug.Break"); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        static void Write(string level, object message)
        {
            Console.WriteLine("[" + level + "] " + message);
        }
    }
}
