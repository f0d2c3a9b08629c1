// Stand-in for the Unity engine's Time (frame clock advanced by Engine.RunFrames).
namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Returns the raw deltaTime, where Unity smooths its value over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float timeSinceLevelLoad { get { return time; } }
        public static float fixedTime { get { return time; } }
        public static float fixedDeltaTime { get; set; }
        public static float maximumDeltaTime { get; set; }
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }

        /// <summary>Simulated too: the unscaled time of the frame loop, so runs are repeatable.</summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        static Time() { ResetClock(); }

        internal static void ResetClock()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
        }

        internal static void BeginFrame(float frameDuration)
        {
            frameCount++;
            unscaledDeltaTime = frameDuration;
            unscaledTime += frameDuration;
            // Unlike Unity, which caps deltaTime at maximumDeltaTime, this stub scales the frame
            // duration by timeScale without any cap.
            deltaTime = frameDuration * s_TimeScale;
            time += deltaTime;
        }
    }
}
