// Stand-in for UnityEngine's Random (the Unity engine is not here): xorshift128, seeded 0 on EngineLoop.Reset so runs repeat.
namespace UnityEngine;

public static class Random
{
    static uint s_x, s_y, s_z, s_w;

    static Random() { InitState(0); }

    public static void InitState(int seed)
    {
        s_x = (uint)seed;
        s_y = s_x * 1812433253u + 1u;
        s_z = s_y * 1812433253u + 1u;
        s_w = s_z * 1812433253u + 1u;
    }

    static uint Next()
    {
        uint t = s_x ^ (s_x << 11);
        s_x = s_y; s_y = s_z; s_z = s_w;
        return s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
    }

    // 0..1 inclusive.
    public static float value => (Next() & 0x7FFFFFu) / 8388607f;
    // min..max inclusive.
    public static float Range(float min, float max) => min + (max - min) * value;
    // min inclusive, max exclusive (min when max <= min).
    public static int Range(int min, int max) => max <= min ? min : (int)(min + (long)(Next() % (ulong)((long)max - min)));
}
