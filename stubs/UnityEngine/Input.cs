// Stand-in for UnityEngine's Input and KeyCode (the Unity engine is not here): mouse button 0 and keys, set by the
// example through the stand-in-only SetMouse/PressKey; the state applies from the next EngineLoop.Frame().
using System.Collections.Generic;

namespace UnityEngine;

public static partial class Input
{
    static bool s_held, s_down, s_up, s_stagedHeld;
    static Vector3 s_position, s_stagedPosition;
    static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_stagedKeys = new HashSet<KeyCode>();

    public static Vector3 mousePosition => s_position;
    public static bool GetMouseButton(int button) => button == 0 && s_held;
    public static bool GetMouseButtonDown(int button) => button == 0 && s_down;
    public static bool GetMouseButtonUp(int button) => button == 0 && s_up;
    public static bool GetKey(KeyCode key) => s_keys.Contains(key);
    public static bool GetKeyDown(KeyCode key) => s_keys.Contains(key);
    public static bool GetKeyUp(KeyCode key) => s_keys.Contains(key);

    // Stand-in-only: button 0 held or not at this pixel position; Down/Up come from the change between frames.
    public static void SetMouse(bool held, Vector3 pixelPosition)
    {
        s_stagedHeld = held;
        s_stagedPosition = pixelPosition;
    }

    // Stand-in-only: GetKey, GetKeyDown and GetKeyUp are true for this key during the next frame only.
    public static void PressKey(KeyCode key) => s_stagedKeys.Add(key);

    internal static void BeginFrame()
    {
        s_down = s_stagedHeld && !s_held;
        s_up = !s_stagedHeld && s_held;
        s_held = s_stagedHeld;
        s_position = s_stagedPosition;
        s_keys.Clear();
        s_keys.UnionWith(s_stagedKeys);
        s_stagedKeys.Clear();
    }

    internal static void EndFrame()
    {
        s_down = s_up = false;
        s_keys.Clear();
    }

    internal static void Reset()
    {
        s_held = s_down = s_up = s_stagedHeld = false;
        s_position = s_stagedPosition = new Vector3(0f, 0f, 0f);
        s_keys.Clear();
        s_stagedKeys.Clear();
    }
}

public enum KeyCode
{
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
}
