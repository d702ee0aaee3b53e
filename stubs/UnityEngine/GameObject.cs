// Stand-in for UnityEngine's GameObject (the Unity engine is not here): components, hierarchy activity, tags, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Stands in for Unity's GameObject: a name, a transform and a list of components, activity worked
/// out through the parent chain, tags and layer, component lookup, SendMessage to MonoBehaviours
/// that are not destroyed, and Find by name or by path.
/// </summary>
public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

public sealed class GameObject : Object
{
    internal readonly List<Component> m_components = new List<Component>();
    internal readonly Transform m_transform;
    internal bool m_activeSelf = true;
    internal bool m_asset;   // created while EngineLoop.BuildingAssets (or parented under an asset)

    public GameObject() : this("New Game Object") { }
    public GameObject(string name)
    {
        this.name = name;
        m_asset = EngineLoop.BuildingAssets;
        m_transform = (Transform)Engine.Create(typeof(Transform), this);
        m_components.Add(m_transform);
        Engine.Objects.Add(this);
    }

    public Transform transform => m_transform;
    public GameObject gameObject => this;
    /// <summary>
    /// Any string is accepted as a tag here, and CompareTag is only a string comparison; Unity
    /// throws when a tag that is not defined in the project is set.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public int layer { get; set; }
    public bool CompareTag(string tag) => this.tag == tag;

    public bool activeSelf => m_activeSelf;
    public bool activeInHierarchy => !m_destroyed && m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy);
    public void SetActive(bool value)
    {
        if (m_activeSelf == value) return;
        bool was = activeInHierarchy;
        m_activeSelf = value;
        if (!m_asset) Engine.ActiveChanged(this, was, activeInHierarchy);
    }

    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    public Component GetComponent(Type type) => m_components.Find(type.IsInstanceOfType);
    public T[] GetComponents<T>() => Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c);
    public Component[] GetComponents(Type type) => m_components.FindAll(type.IsInstanceOfType).ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
    public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive) is [var c, ..] ? c : null;
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
    {
        var result = new List<Component>();
        if (includeInactive || activeInHierarchy) Collect(this, type, includeInactive, result);
        return result.ToArray();
    }
    static void Collect(GameObject go, Type type, bool includeInactive, List<Component> result)
    {
        foreach (Component c in go.m_components) if (type.IsInstanceOfType(c)) result.Add(c);
        foreach (Transform child in go.m_transform.m_children)
            if (includeInactive || child.m_gameObject.m_activeSelf) Collect(child.m_gameObject, type, includeInactive, result);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type componentType)
    {
        Component c = Engine.Create(componentType, this);
        m_components.Add(c);
        if (m_asset) Serializer.FillNulls(c);
        else if (activeInHierarchy) Engine.ActivateComponent(c);
        return c;
    }

    public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
    public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
    public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
    public void SendMessage(string methodName, object value, SendMessageOptions options)
    {
        bool received = false;
        if (!m_asset && activeInHierarchy)
            foreach (Component c in m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed) received |= Engine.Send(mb, methodName, value);
        if (!received && options == SendMessageOptions.RequireReceiver)
            Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }

    // Active scene objects only; "a/b" is a path from a root.
    public static GameObject Find(string name)
    {
        string[] parts = name.Trim('/').Split('/');
        foreach (GameObject go in Engine.Objects)
        {
            if (go.m_asset || !go.activeInHierarchy) continue;
            if (parts.Length == 1) { if (go.name == name) return go; continue; }
            if (go.m_transform.m_parent != null || go.name != parts[0]) continue;
            Transform t = go.m_transform.Find(string.Join("/", parts, 1, parts.Length - 1));
            if (t != null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
        }
        return null;
    }
}
