// Stand-in for the Unity engine's Time (UnityEngine): scaled and unscaled clocks the frame loop advances. Unity itself is not rebuilt; just what this project's code calls.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeAsDouble;
        internal static double unscaledTimeAsDouble;

        public static int frameCount { get; private set; }
        public static float time => (float)timeAsDouble;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)unscaledTimeAsDouble;
        public static float unscaledDeltaTime { get; private set; }

        /// <summary>Static, so it survives scene loads.</summary>
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTimeAsDouble += dt;
            deltaTime = dt * timeScale;
            timeAsDouble += deltaTime;
        }
    }
}
