// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (the Unity engine is not here).
using System;
using System.Collections;

namespace UnityEngine;

public class Component : Object
{
    [ThreadStatic] internal static GameObject s_constructing;
    internal GameObject m_gameObject;
    internal bool m_awoken, m_started, m_filled;

    public Component() { m_gameObject = s_constructing; }

    public GameObject gameObject => m_gameObject;
    public Transform transform => m_gameObject.m_transform;
    public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
    public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
    public bool CompareTag(string tag) => m_gameObject.tag == tag;

    public T GetComponent<T>() => m_gameObject.GetComponent<T>();
    public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
    public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
    public Component[] GetComponents(Type type) => m_gameObject.GetComponents(type);
    public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
    public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentInChildren(type, includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_gameObject.GetComponentsInChildren(type, includeInactive);

    public void SendMessage(string methodName) => m_gameObject.SendMessage(methodName);
    public void SendMessage(string methodName, object value) => m_gameObject.SendMessage(methodName, value);
    public void SendMessage(string methodName, object value, SendMessageOptions options) => m_gameObject.SendMessage(methodName, value, options);

    // Stand-in engine hooks for non-script components (same assembly only).
    internal virtual void OnEngineAwake() { }
    internal virtual void OnEngineDestroy() { }
}

public class Behaviour : Component
{
    [SerializeField] bool m_Enabled = true;
    internal bool m_enabledNow;   // OnEnable has run and OnDisable not yet

    public bool enabled
    {
        get => m_Enabled;
        set
        {
            if (m_Enabled == value) return;
            m_Enabled = value;
            if (m_gameObject == null || m_gameObject.m_asset || !m_awoken || m_destroyed) return;
            if (value && m_gameObject.activeInHierarchy) Engine.Enable(this);
            else if (!value) Engine.Disable(this);
        }
    }
    public bool isActiveAndEnabled => m_Enabled && m_gameObject.activeInHierarchy;

    internal virtual void OnEngineEnable() { }
    internal virtual void OnEngineDisable() { }
}

public class MonoBehaviour : Behaviour
{
    /// <summary>
    /// Unity's MonoBehaviour also has string overloads of StartCoroutine and StopCoroutine, plus
    /// Invoke, InvokeRepeating and CancelInvoke; this stub offers only the IEnumerator and
    /// Coroutine forms.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (m_gameObject.m_asset || !m_gameObject.activeInHierarchy || m_destroyed)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return null;
        }
        return Coroutine.Start(this, routine);
    }
    public void StopCoroutine(Coroutine routine) => Coroutine.Stop(this, routine, null);
    public void StopCoroutine(IEnumerator routine) => Coroutine.Stop(this, null, routine);
    public void StopAllCoroutines() => Coroutine.StopAll(this);
}
