// Stand-in for UnityEngine's Debug (the Unity engine is not here): messages go to standard output, errors prefixed.
using System;

namespace UnityEngine;

public static class Debug
{
    public static void Log(object message) => Write("", message, LogType.Log);
    /// <summary>
    /// Each context overload here drops its context and logs only the message; in Unity the context
    /// ties the message to that object in the Console.
    /// </summary>
    public static void Log(object message, Object context) => Log(message);
    public static void LogWarning(object message) => Write("WARNING: ", message, LogType.Warning);
    public static void LogWarning(object message, Object context) => LogWarning(message);
    public static void LogError(object message) => Write("ERROR: ", message, LogType.Error);
    public static void LogError(object message, Object context) => LogError(message);
    public static void LogException(Exception exception) => Write("ERROR: ", exception, LogType.Exception);
    public static void LogException(Exception exception, Object context) => LogException(exception);

    static void Write(string prefix, object message, LogType type)
    {
        string text = message == null ? "Null" : message.ToString();
        if (message is Exception)   // without the reflection frames of the message call
            text = string.Join("\n", Array.FindAll(text.Split('\n'), l => !l.Contains(" System.Reflection.") && !l.Contains(" System.RuntimeMethodHandle.")));
        Console.WriteLine(prefix + text);
        Application.Log(message is Exception e ? e.GetType().Name + ": " + e.Message : text, message is Exception x ? x.StackTrace ?? "" : "", type);
    }
}
