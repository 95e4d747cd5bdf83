// Stand-in for the Unity engine (Time); not the real thing.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>Frame timing, advanced by <see cref="EngineHost.RunFrame"/>.</summary>
    public static class Time
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>Frames run in this process: unlike frameCount it outlives <see cref="EngineHost.Reset"/>, so an input
        /// edge recorded before a reset never falls on a frame after it.</summary>
        internal static int ProcessFrameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup => (float)_clock.Elapsed.TotalSeconds;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            frameCount++;
            ProcessFrameCount++;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
