// Stand-in for UnityEngine's Application, RuntimePlatform and NetworkReachability (the Unity engine is not here):
// an Android player whose network reachability a test may set.
using System;

namespace UnityEngine;

public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

public static class Application
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;

    public static RuntimePlatform platform => RuntimePlatform.Android;
    public static bool isEditor => false;
    public static bool isMobilePlatform => true;
    public static int targetFrameRate { get; set; } = -1;
    // Settable: stand-in-only.
    public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
    public static string persistentDataPath => EngineLoop.DataFolder;
    /// <summary>
    /// The URL is only printed to standard output; Unity opens it.
    /// </summary>
    public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    /// <summary>
    /// Nothing happens here, unlike Unity, where Quit closes the running player.
    /// </summary>
    public static void Quit() { }

    internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

    internal static void Reset()
    {
        targetFrameRate = -1;
        internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }
}
