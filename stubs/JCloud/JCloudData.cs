// Stand-in for the JCloud plug-in (cloud key-value store, not available here): int and string values kept in
// memory and written on Save to Application.persistentDataPath/jcloud.json; (re)read when the data folder
// changes. Stand-in-only InjectExternalChange: another device changed a key, raising ExternalChanges.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class JCloudData
{
    static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
    static string s_folder;
    static bool s_loaded;

    public static event Action<JCloudDataExternalChange> ExternalChanges;

    static JCloudData()
    {
        EngineLoop.OnReset += () => { s_loaded = false; ExternalChanges = null; };
    }

    static Dictionary<string, object> Values
    {
        get
        {
            string folder = Application.persistentDataPath;
            if (s_loaded && folder == s_folder) return s_values;
            s_loaded = true;
            s_folder = folder;
            s_values.Clear();
            string path = FilePath;
            if (path != null && File.Exists(path))
            {
                foreach (KeyValuePair<string, JsonElement> pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
                    s_values[pair.Key] = pair.Value.ValueKind == JsonValueKind.Number ? (object)pair.Value.GetInt32() : pair.Value.GetString();
            }
            return s_values;
        }
    }

    static string FilePath
    {
        get { return string.IsNullOrEmpty(s_folder) ? null : Path.Combine(s_folder, "jcloud.json"); }
    }

    public static bool HasKey(string key) { return Values.ContainsKey(key); }

    public static int GetInt(string key)
    {
        object value;
        return Values.TryGetValue(key, out value) && value is int ? (int)value : 0;
    }

    public static string GetString(string key)
    {
        object value;
        return Values.TryGetValue(key, out value) && value is string ? (string)value : "";
    }

    public static void SetInt(string key, int value) { Values[key] = value; }

    public static void SetString(string key, string value) { Values[key] = value ?? ""; }

    public static void Save()
    {
        Dictionary<string, object> values = Values;
        if (FilePath == null) return;
        Directory.CreateDirectory(s_folder);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        Debug.Log("JCloud: saved " + values.Count + " keys");
    }

    /// <summary>Stand-in-only: another device set KEY to NEWVALUE (an int, a string, or null = removed).</summary>
    public static void InjectExternalChange(string key, object newValue)
    {
        if (newValue != null && !(newValue is int) && !(newValue is string))
            throw new ArgumentException("JCloud keeps ints and strings", "newValue");
        object oldValue;
        Values.TryGetValue(key, out oldValue);
        if (newValue == null) Values.Remove(key);
        else Values[key] = newValue;
        Debug.Log("JCloud: external change " + key + ": " + (oldValue ?? "none") + " -> " + (newValue ?? "none"));
        if (ExternalChanges != null)
            ExternalChanges(new JCloudDataExternalChange(new[] { new JCloudKeyValueChange(key, oldValue, newValue) }));
    }
}

public class JCloudDataExternalChange
{
    public JCloudDataExternalChange(IEnumerable<JCloudKeyValueChange> changedKeyValues)
    {
        ChangedKeyValues = changedKeyValues;
    }

    public IEnumerable<JCloudKeyValueChange> ChangedKeyValues { get; private set; }
}

public class JCloudKeyValueChange
{
    public JCloudKeyValueChange(string key, object oldValue, object newValue)
    {
        Key = key;
        OldValue = oldValue;
        NewValue = newValue;
    }

    public string Key { get; private set; }
    public object OldValue { get; private set; }
    public object NewValue { get; private set; }
}
