// Stand-in for UnityEngine's PlayerPrefs (the Unity engine is not here): kept in EngineLoop.DataFolder/PlayerPrefs.txt
// (JSON: key -> [kind, value]), written on every change, read when the data folder is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public static class PlayerPrefs
{
    static readonly SortedDictionary<string, object> s_values = new SortedDictionary<string, object>(StringComparer.Ordinal);

    static string FilePath => string.IsNullOrEmpty(EngineLoop.DataFolder) ? null : Path.Combine(EngineLoop.DataFolder, "PlayerPrefs.txt");

    public static bool HasKey(string key) => s_values.ContainsKey(key);
    public static int GetInt(string key, int defaultValue = 0) => s_values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => s_values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
    public static string GetString(string key, string defaultValue = "") => s_values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    public static void SetInt(string key, int value) => Set(key, value);
    public static void SetFloat(string key, float value) => Set(key, value);
    public static void SetString(string key, string value) => Set(key, value ?? "");
    public static void DeleteKey(string key) { if (s_values.Remove(key)) Save(); }
    public static void DeleteAll() { s_values.Clear(); Save(); }

    static void Set(string key, object value)
    {
        s_values[key] = value;
        // Every change is written to disk at once here, where Unity keeps changes in memory until
        // Save is called or the application quits normally.
        Save();
    }

    public static void Save()
    {
        if (FilePath == null) return;
        var file = new SortedDictionary<string, string[]>(StringComparer.Ordinal);
        foreach (KeyValuePair<string, object> p in s_values)
            file[p.Key] = new[] { p.Value is int ? "int" : p.Value is float ? "float" : "string", Convert.ToString(p.Value, CultureInfo.InvariantCulture) };
        File.WriteAllText(FilePath, JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true }));
    }

    // (Re)loads from the data folder; called when EngineLoop.DataFolder is set.
    internal static void Load()
    {
        s_values.Clear();
        if (FilePath == null || !File.Exists(FilePath)) return;
        Dictionary<string, string[]> file;
        try { file = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)); }
        catch (JsonException) { Debug.LogWarning("PlayerPrefs: ignoring unreadable " + FilePath); return; }
        foreach (KeyValuePair<string, string[]> p in file)
            s_values[p.Key] = p.Value[0] == "int" ? int.Parse(p.Value[1], CultureInfo.InvariantCulture)
                : p.Value[0] == "float" ? float.Parse(p.Value[1], CultureInfo.InvariantCulture) : (object)p.Value[1];
    }
}
