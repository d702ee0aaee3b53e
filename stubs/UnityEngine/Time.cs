// Stand-in for UnityEngine's Time (the Unity engine is not here): frames of 1/60 s, no wall clock, so runs repeat exactly.
namespace UnityEngine;

public static class Time
{
    const double Frame = 1.0 / 60.0;
    internal static double s_time, s_realtime, s_fixedTime, s_fixedAccum;
    internal static bool s_inFixed;
    static int s_frameCount;
    static float s_timeScale = 1f, s_fixedDeltaTime = 0.02f;

    public static float deltaTime => s_inFixed ? s_fixedDeltaTime : (float)Frame * s_timeScale;
    public static float unscaledDeltaTime => (float)Frame;
    public static float fixedDeltaTime { get => s_fixedDeltaTime; set => s_fixedDeltaTime = value; }
    public static float time => (float)(s_inFixed ? s_fixedTime : s_time);
    public static float realtimeSinceStartup => (float)s_realtime;
    public static float timeScale { get => s_timeScale; set => s_timeScale = value < 0f ? 0f : value; }
    public static int frameCount => s_frameCount;

    internal static void BeginFrame()
    {
        s_frameCount++;
        // Frame 120 gives 2 s whatever timeScale is; Unity reads the clock.
        s_realtime = s_frameCount * Frame;
        s_time += Frame * s_timeScale;
    }

    internal static void Reset()
    {
        s_time = s_realtime = s_fixedTime = s_fixedAccum = 0;
        s_inFixed = false;
        s_frameCount = 0;
        s_timeScale = 1f;
        s_fixedDeltaTime = 0.02f;
    }
}
