// Stand-in for UnityEngine.Time: the frame loop's clocks (fixed frame step, scaled and unscaled).
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time;
        internal static double s_fixedTime;
        internal static float s_deltaTime;
        internal static float s_unscaledDeltaTime;
        internal static float s_timeScale = 1f;
        internal static float s_fixedDeltaTime = 0.02f;
        internal static bool s_inFixedStep;

        internal static void Reset()
        {
            s_time = s_fixedTime = 0d;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_timeScale = 1f;
            s_fixedDeltaTime = 0.02f;
            s_inFixedStep = false;
        }

        /// <summary>Scaled seconds of this frame; inside a fixed step, the fixed step.</summary>
        public static float deltaTime => s_inFixedStep ? s_fixedDeltaTime : s_deltaTime;

        public static float unscaledDeltaTime => s_unscaledDeltaTime;

        /// <summary>Scaled seconds since start; inside a fixed step, the fixed clock.</summary>
        public static float time => (float)(s_inFixedStep ? s_fixedTime : s_time);

        public static float fixedDeltaTime
        {
            get => s_fixedDeltaTime;
            set => s_fixedDeltaTime = value < 0.0001f ? 0.0001f : value;
        }

        public static float timeScale
        {
            get => s_timeScale;
            set
            {
                if (value < 0f || float.IsNaN(value))
                {
                    Debug.LogError("Time.timeScale is out of range. The value must be between 0.0 and 100.0.");
                    return;
                }
                s_timeScale = value > 100f ? 100f : value;
            }
        }
    }
}
