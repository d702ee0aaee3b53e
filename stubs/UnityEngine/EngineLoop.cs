// Stand-in for the Unity player's frame loop (the Unity engine is not here): stand-in-only EngineLoop plus the engine's
// bookkeeping (scene registry, Awake/OnEnable/Start/Update messages, destruction).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine;

public static class EngineLoop
{
    static string s_dataFolder;

    // Folder for PlayerPrefs and plug-in saves (created if missing); setting it (re)loads PlayerPrefs. Null: nothing persisted.
    public static string DataFolder
    {
        get => s_dataFolder;
        set { s_dataFolder = value; if (!string.IsNullOrEmpty(value)) Directory.CreateDirectory(value); PlayerPrefs.Load(); }
    }
    // While true every new GameObject (and its children) is an asset: no messages, not found by Find*.
    public static bool BuildingAssets { get; set; }
    public static event Action OnReset;

    public static void Reset(string dataFolder)
    {
        BuildingAssets = false;
        foreach (GameObject go in Engine.Objects.ToArray())
            if (!go.m_destroyed && !go.m_asset && go.m_transform.m_parent == null) Engine.DestroyNow(go);
        foreach (GameObject go in Engine.Objects) Engine.MarkDestroyed(go);
        Engine.Objects.Clear();
        Engine.Live.Clear();
        Engine.PendingDestroys.Clear();
        Engine.TimedDestroys.Clear();
        Coroutine.s_running.Clear();
        Animator.s_running.Clear();
        Time.Reset();
        Input.Reset();
        // Each reset seeds Random with 0, so runs repeat the same numbers; the Unity player starts
        // from an arbitrary seed instead.
        Random.InitState(0);
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        Application.Reset();
        Social.Active = null;
        Physics2D.gravity = new Vector2(0f, -9.81f);
        OnReset?.Invoke();
        DataFolder = dataFolder;
    }

    public static void Frame()
    {
        Time.BeginFrame();
        Input.BeginFrame();
        Engine.RunStarts();
        Time.s_fixedAccum += Time.deltaTime;
        while (Time.fixedDeltaTime > 0f && Time.s_fixedAccum >= Time.fixedDeltaTime - 1e-7)
        {
            Time.s_fixedAccum -= Time.fixedDeltaTime;
            Time.s_fixedTime += Time.fixedDeltaTime;
            Time.s_inFixed = true;
            try
            {
                Engine.RunMessage("FixedUpdate");
                try { Physics2D.Simulate(Time.fixedDeltaTime); }
                catch (Exception e) { Debug.LogException(e); }
            }
            finally { Time.s_inFixed = false; }
        }
        Physics2D.InterpolateTransforms();
        Engine.RunStarts();
        Engine.RunMessage("Update");
        Coroutine.Tick();
        Animator.Tick(Time.unscaledDeltaTime);
        Engine.RunMessage("LateUpdate");
        Engine.EndOfFrame();
        Input.EndFrame();
    }

    public static void Run(float seconds)
    {
        // Counts 60 frames per second instead of timing them as the Unity player does. For
        // example, 0.1f times 60 comes to just above 6, and the 1e-4 keeps that at 6 frames
        // instead of 7.
        for (int i = (int)Math.Ceiling(seconds * 60.0 - 1e-4); i > 0; i--) Frame();
    }
}

internal static class Engine
{
    internal static readonly List<GameObject> Objects = new List<GameObject>();      // scene objects and assets, creation order
    internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();   // awoken scene scripts, awake order
    internal static readonly List<Object> PendingDestroys = new List<Object>();
    internal static readonly List<(Object obj, double time)> TimedDestroys = new List<(Object, double)>();

    sealed class Msg { public MethodInfo Method; public int Args; public Type ArgType; }
    static readonly Dictionary<(Type, string), Msg> s_messages = new Dictionary<(Type, string), Msg>();

    // A message method by name, public or private, declared in the class or a base class (below MonoBehaviour).
    static Msg Find(Type type, string name)
    {
        if (s_messages.TryGetValue((type, name), out Msg msg)) return msg;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = type; msg == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (MethodInfo m in t.GetMethods(flags))
            {
                if (m.Name != name || m.IsGenericMethodDefinition) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length > 1) continue;
                msg = new Msg { Method = m, Args = ps.Length, ArgType = ps.Length == 1 ? ps[0].ParameterType : null };
                if (ps.Length == 0) break;
            }
        return s_messages[(type, name)] = msg;
    }

    static void Invoke(MonoBehaviour target, Msg msg, object arg)
    {
        try
        {
            object[] args = null;
            if (msg.Args == 1)
                args = new[] { arg == null && msg.ArgType.IsValueType ? Activator.CreateInstance(msg.ArgType) : arg };
            msg.Method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
        catch (Exception e) { Debug.LogException(e); }
    }

    internal static bool Send(MonoBehaviour target, string name, object arg = null)
    {
        Msg msg = Find(target.GetType(), name);
        if (msg != null) Invoke(target, msg, arg);
        return msg != null;
    }

    internal static Component Create(Type type, GameObject go)
    {
        if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            throw new ArgumentException("AddComponent: " + type + " is not a concrete Component");
        GameObject previous = Component.s_constructing;
        Component.s_constructing = go;   // so the Component constructor knows its object
        try { var c = (Component)Activator.CreateInstance(type, true); c.m_gameObject = go; return c; }
        finally { Component.s_constructing = previous; }
    }

    // Awake (first time) and OnEnable for every component of go and its active children.
    internal static void Activate(GameObject go)
    {
        if (go.m_asset || !go.activeInHierarchy) return;
        foreach (Component c in go.m_components.ToArray())
        {
            if (!go.activeInHierarchy) return;
            if (c.m_gameObject == go && !c.m_destroyed) ActivateComponent(c);
        }
        foreach (Transform child in go.m_transform.m_children.ToArray())
            if (child.m_gameObject.m_activeSelf) Activate(child.m_gameObject);
    }

    internal static void ActivateComponent(Component c)
    {
        if (!c.m_awoken)
        {
            c.m_awoken = true;
            if (!c.m_filled) Serializer.FillNulls(c);
            if (c is MonoBehaviour mb) { Live.Add(mb); Send(mb, "Awake"); }
            else c.OnEngineAwake();
        }
        if (c is Behaviour b && b.enabled && !c.m_destroyed && c.m_gameObject.activeInHierarchy) Enable(b);
    }

    internal static void Deactivate(GameObject go)
    {
        foreach (Component c in go.m_components.ToArray())
        {
            if (c is Behaviour b) Disable(b);
            if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
        }
        foreach (Transform child in go.m_transform.m_children.ToArray()) Deactivate(child.m_gameObject);
    }

    internal static void ActiveChanged(GameObject go, bool was, bool now)
    {
        if (was && !now) Deactivate(go);
        else if (now && !was) Activate(go);
    }

    internal static void SetAsset(GameObject go, bool asset)
    {
        go.m_asset = asset;
        foreach (Transform child in go.m_transform.m_children) SetAsset(child.m_gameObject, asset);
    }

    internal static void Enable(Behaviour b)
    {
        if (b.m_enabledNow) return;
        b.m_enabledNow = true;
        if (b is MonoBehaviour mb) Send(mb, "OnEnable"); else b.OnEngineEnable();
    }

    internal static void Disable(Behaviour b)
    {
        if (!b.m_enabledNow) return;
        b.m_enabledNow = false;
        if (b is MonoBehaviour mb) Send(mb, "OnDisable"); else b.OnEngineDisable();
    }

    static bool Running(MonoBehaviour b) => !b.m_destroyed && b.m_enabledNow && b.m_gameObject.activeInHierarchy;

    // Start for every awoken, enabled, not yet started script (scripts created meanwhile included).
    internal static void RunStarts()
    {
        for (int i = 0; i < Live.Count; i++)
        {
            MonoBehaviour b = Live[i];
            if (b.m_started || !Running(b)) continue;
            b.m_started = true;
            Send(b, "Start");
        }
    }

    internal static void RunMessage(string name)
    {
        int count = Live.Count;
        for (int i = 0; i < count; i++)
        {
            MonoBehaviour b = Live[i];
            if (!b.m_started || !Running(b)) continue;
            Msg msg = Find(b.GetType(), name);
            if (msg != null) Invoke(b, msg, null);
        }
    }

    internal static void EndOfFrame()
    {
        foreach (var timed in TimedDestroys.ToArray())
            if (timed.time <= Time.s_time + 1e-6) { TimedDestroys.Remove(timed); Object.Destroy(timed.obj); }
        while (PendingDestroys.Count > 0)
        {
            Object[] batch = PendingDestroys.ToArray();
            PendingDestroys.Clear();
            foreach (Object o in batch) DestroyNow(o);
        }
        Live.RemoveAll(b => b.m_destroyed);
        Objects.RemoveAll(g => g.m_destroyed);
    }

    internal static void DestroyNow(Object obj)
    {
        if (Object.IsNull(obj)) return;
        obj.m_pendingDestroy = true;
        if (obj is GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (GameObject g in all)
                foreach (Component c in g.m_components.ToArray()) Teardown(c);
            go.m_transform.m_parent?.m_children.Remove(go.m_transform);
            go.m_transform.m_parent = null;
            foreach (GameObject g in all) MarkDestroyed(g);
        }
        else if (obj is Transform)
            Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
        else if (obj is Component c)
        {
            Teardown(c);
            c.m_destroyed = true;
            c.m_gameObject.m_components.Remove(c);
        }
        else obj.m_destroyed = true;
    }

    internal static void MarkDestroyed(GameObject go)
    {
        go.m_destroyed = true;
        foreach (Component c in go.m_components) c.m_destroyed = true;
    }

    static void Collect(GameObject go, List<GameObject> all)
    {
        all.Add(go);
        foreach (Transform child in go.m_transform.m_children) Collect(child.m_gameObject, all);
    }

    // OnDisable and OnDestroy for a component that was awake in the scene.
    static void Teardown(Component c)
    {
        if (c.m_destroyed || !c.m_awoken || c.m_gameObject.m_asset) return;
        if (c is Behaviour b) Disable(b);
        if (c is MonoBehaviour mb) { Coroutine.StopAll(mb); Send(mb, "OnDestroy"); }
        else c.OnEngineDestroy();
    }
}
