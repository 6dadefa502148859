// Part of the Unity stand-in: UnityEngine.Time, advanced by the host's player loop (see README, stubs/).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static double timeAsDouble { get; internal set; }
        public static float time => (float)timeAsDouble;
        public static double unscaledTimeAsDouble { get; internal set; }
        public static float unscaledTime => (float)unscaledTimeAsDouble;
        public static int frameCount { get; internal set; }
        public static double realtimeSinceStartupAsDouble => Clock.Elapsed.TotalSeconds;
        public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;

        /// <summary>Advances the clock by one frame; the host's player loop calls it.</summary>
        internal static void AdvanceFrame(float delta)
        {
            deltaTime = delta;
            unscaledDeltaTime = delta;
            timeAsDouble += delta;
            unscaledTimeAsDouble += delta;
            frameCount++;
        }
    }
}
