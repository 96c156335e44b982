// Stand-in for UnityEngine.Time (simulated clock advanced by Engine.Step, so runs are repeatable), written from the game's callers.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_UnscaledTime, s_FixedTime, s_FixedUnscaledTime, s_Realtime, s_LevelLoadTime;
        internal static float s_Delta, s_UnscaledDelta;
        internal static float s_Smooth = 1f / 60f;
        internal static int s_FrameCount;
        internal static bool s_InFixed;
        static float s_TimeScale = 1f, s_FixedDelta = 0.02f;

        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);
        public static float unscaledTime => (float)(s_InFixed ? s_FixedUnscaledTime : s_UnscaledTime);
        public static float deltaTime => s_InFixed ? s_FixedDelta : s_Delta;
        public static float unscaledDeltaTime => s_InFixed ? fixedUnscaledDeltaTime : s_UnscaledDelta;
        public static float fixedDeltaTime { get => s_FixedDelta; set => s_FixedDelta = value > 0.0001f ? value : 0.0001f; }
        public static float fixedUnscaledDeltaTime => s_TimeScale > 0f ? s_FixedDelta / s_TimeScale : s_FixedDelta;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0f ? 0f : value; }
        public static float maximumDeltaTime { get; set; } = 0.33333334f;
        /// <summary>
        /// Unity reads the system clock here, so the value moves even between calls within one
        /// frame. In this stub it moves only when the simulated clock does.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_Realtime;
        public static int frameCount => s_FrameCount;

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_FixedTime = s_FixedUnscaledTime = s_Realtime = s_LevelLoadTime = 0; s_Delta = s_UnscaledDelta = 0f;
            s_Smooth = 1f / 60f; s_FrameCount = 0; s_InFixed = false; s_TimeScale = 1f; s_FixedDelta = 0.02f;
            maximumDeltaTime = 0.33333334f;
        }
    }
}
