// Stand-in for the engine: Time, stepped at a fixed frame time by whoever runs the loop.
namespace UnityEngine
{
    public static class Time
    {
        static float s_timeScale = 1.0f;
        static float s_deltaTime;
        static float s_frameDelta;

        internal static void Reset()
        {
            s_timeScale = 1.0f;
            s_deltaTime = 0.0f;
            s_frameDelta = 0.0f;
            time = 0.0f;
            unscaledTime = 0.0f;
            unscaledDeltaTime = 0.0f;
            realtimeSinceStartup = 0.0f;
            fixedTime = 0.0f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
            timeSinceLevelLoad = 0.0f;
        }

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float deltaTime
        {
            get { return s_deltaTime; }
        }

        /// <summary>
        /// There is no smoothing here: this is the current frame's scaled delta, unlike Unity's
        /// smoothed value.
        /// </summary>
        public static float smoothDeltaTime
        {
            get { return s_frameDelta; }
        }

        public static float unscaledDeltaTime { get; private set; }

        public static float realtimeSinceStartup { get; private set; }

        public static float fixedTime { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedUnscaledDeltaTime
        {
            get { return fixedDeltaTime; }
        }

        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static int frameCount { get; private set; }

        public static float timeSinceLevelLoad { get; private set; }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0.0f ? 0.0f : value; }
        }

        /// <summary>
        /// frameTime is not capped at maximumDeltaTime here, while Unity clamps deltaTime to that
        /// value.
        /// </summary>
        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            unscaledDeltaTime = frameTime;
            unscaledTime += frameTime;
            realtimeSinceStartup += frameTime;
            s_frameDelta = frameTime * s_timeScale;
            s_deltaTime = s_frameDelta;
            time += s_frameDelta;
            timeSinceLevelLoad += s_frameDelta;
        }

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            s_deltaTime = fixedDeltaTime;
        }

        internal static void EndFixedSteps(float scaledDelta)
        {
            s_deltaTime = scaledDelta;
        }
    }
}
