// Stand-in for the Unity engine's Time: every frame advances by a fixed 1/60 s (scaled by timeScale); no wall clock, realtime values follow the same fixed step.
namespace UnityEngine
{
    public static class Time
    {
        const double frameStep = 1.0 / 60.0;
        static double s_Time, s_Unscaled, s_FixedTime;
        static float s_DeltaTime;
        static bool s_InFixed;

        public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_DeltaTime; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get { return s_InFixed ? (float)s_FixedTime : (float)s_Time; } }
        public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
        public static float fixedDeltaTime { get; set; } = (float)frameStep;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            frameCount++;
            unscaledDeltaTime = (float)frameStep;
            s_DeltaTime = (float)(frameStep * timeScale);
            s_Unscaled += frameStep;
            s_Time += frameStep * timeScale;
        }
        // Fixed steps catch up with the scaled time: one a frame at timeScale 1.
        internal static bool BeginFixedStep()
        {
            double step = fixedDeltaTime == (float)frameStep ? frameStep : fixedDeltaTime;
            if (step <= 0 || s_FixedTime + step > s_Time + 1e-9) return false;
            s_FixedTime += step;
            s_InFixed = true;
            return true;
        }
        internal static void EndFixedStep() { s_InFixed = false; }

        internal static void Reset()
        {
            s_Time = s_Unscaled = s_FixedTime = 0;
            s_DeltaTime = unscaledDeltaTime = 0f;
            s_InFixed = false;
            fixedDeltaTime = (float)frameStep;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
