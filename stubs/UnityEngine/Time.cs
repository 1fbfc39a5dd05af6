// Stand-in for UnityEngine.Time (Unity engine): game time advances by EngineLoop.FrameDeltaTime each frame
// (scaled by timeScale); realtimeSinceStartup follows the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static partial class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static float gameTime;
        internal static float unscaledGameTime;
        internal static float frameDelta;
        internal static bool inFixedUpdate;
        internal static int frames;

        /// <summary>
        /// Inside fixed update this still gives gameTime, unlike Unity, where time read from
        /// FixedUpdate gives fixedTime.
        /// </summary>
        public static float time { get { return gameTime; } }
        public static float unscaledTime { get { return unscaledGameTime; } }
        public static float deltaTime { get { return inFixedUpdate ? fixedDeltaTime : frameDelta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get { return frames; } }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void Reset()
        {
            gameTime = 0f;
            unscaledGameTime = 0f;
            frameDelta = 0f;
            frames = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
