// Stand-in for the Unity engine's Time: frame time values kept here and advanced by the host's frame loop.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch sinceStartup = Stopwatch.StartNew();

        private static double realtimeOffset;

        public static float time { get; set; }

        public static float deltaTime { get; set; }

        public static float unscaledTime { get; set; }

        public static float unscaledDeltaTime { get; set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; set; }

        // Real seconds since start; a host that fast-forwards may set it ahead.
        public static float realtimeSinceStartup
        {
            get => (float)(sinceStartup.Elapsed.TotalSeconds + realtimeOffset);
            set => realtimeOffset = value - sinceStartup.Elapsed.TotalSeconds;
        }

        // Starts a new frame that is unscaledDelta seconds after the last one.
        public static void Advance(float unscaledDelta)
        {
            unscaledDeltaTime = unscaledDelta;
            unscaledTime += unscaledDelta;
            deltaTime = unscaledDelta * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }
}
