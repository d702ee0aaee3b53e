// Stand-in for UnityEngine's Object (the Unity engine is not here): Unity null, instance ids, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Stands in for Unity's Object: instance ids, Unity-style null for destroyed objects, Instantiate
/// through the serializer, deferred or timed Destroy, and lookups of active scene objects.
/// </summary>
public class Object
{
    static int s_nextId;
    readonly int m_instanceId = ++s_nextId;
    string m_name = "";
    internal bool m_destroyed, m_pendingDestroy;

    public virtual string name { get => m_name; set => m_name = value; }
    public int GetInstanceID() => m_instanceId;
    public override int GetHashCode() => m_instanceId;
    public override bool Equals(object other) => other == null ? m_destroyed : ReferenceEquals(this, other);
    public override string ToString() => name + " (" + GetType().FullName + ")";

    // Unity null: a destroyed object compares equal to null and converts to false.
    internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
    public static implicit operator bool(Object o) => !IsNull(o);
    public static bool operator ==(Object a, Object b)
    {
        bool an = IsNull(a), bn = IsNull(b);
        return an || bn ? an && bn : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static Object Instantiate(Object original) => Serializer.Instantiate(original, null, null);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Serializer.Instantiate(original, position, rotation);
    public static T Instantiate<T>(T original) where T : Object => (T)Serializer.Instantiate(original, null, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Serializer.Instantiate(original, position, rotation);

    // Destroy happens at the end of the frame (EngineLoop.Frame); DestroyImmediate at once.
    public static void Destroy(Object obj) => Destroy(obj, 0f);
    public static void Destroy(Object obj, float t)
    {
        if (IsNull(obj) || obj.m_pendingDestroy) return;
        if (t > 0f) { Engine.TimedDestroys.Add((obj, Time.s_time + t)); return; }
        obj.m_pendingDestroy = true;
        Engine.PendingDestroys.Add(obj);
    }
    public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);
    /// <summary>
    /// This does nothing here, while Unity keeps the object alive when a new scene is loaded.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }

    // Active scene objects only (never assets), in creation order.
    public static Object[] FindObjectsOfType(Type type)
    {
        var result = new List<Object>();
        foreach (GameObject go in Engine.Objects.ToArray())
        {
            if (go.m_destroyed || go.m_asset || !go.activeInHierarchy) continue;
            if (type.IsInstanceOfType(go)) result.Add(go);
            foreach (Component c in go.m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) result.Add(c);
        }
        return result.ToArray();
    }
    public static Object FindObjectOfType(Type type)
    {
        Object[] all = FindObjectsOfType(type);
        return all.Length > 0 ? all[0] : null;
    }
}
