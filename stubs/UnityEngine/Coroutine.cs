// Stand-in for UnityEngine's coroutines (the Unity engine is not here): Coroutine, YieldInstruction, WaitForSeconds
// (scaled time) and WaitForSecondsRealtime; resumed after Update, stopped when their object is destroyed or deactivated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float m_Seconds;
    public WaitForSeconds(float seconds) { m_Seconds = seconds; }
}

/// <summary>
/// In Unity this class derives from CustomYieldInstruction and waits through keepWaiting; here it
/// is a plain YieldInstruction that Coroutine.Step reads only through waitTime.
/// </summary>
public class WaitForSecondsRealtime : YieldInstruction
{
    public float waitTime { get; set; }
    public WaitForSecondsRealtime(float time) { waitTime = time; }
}

public sealed class Coroutine : YieldInstruction
{
    internal static readonly List<Coroutine> s_running = new List<Coroutine>();

    readonly MonoBehaviour m_owner;
    readonly IEnumerator m_routine;
    readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
    Coroutine m_waitFor;
    double m_until = double.NegativeInfinity;
    bool m_realtime;
    int m_yieldFrame;
    internal bool m_done;

    Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_routine = routine; m_stack.Push(routine); }

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
    {
        var c = new Coroutine(owner, routine);
        s_running.Add(c);
        c.Step();
        return c;
    }

    internal static void Stop(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator)
    {
        foreach (Coroutine c in s_running)
            if (c.m_owner == owner && (c == routine || (enumerator != null && c.m_routine == enumerator))) c.m_done = true;
    }

    internal static void StopAll(MonoBehaviour owner)
    {
        foreach (Coroutine c in s_running) if (ReferenceEquals(c.m_owner, owner)) c.m_done = true;
    }

    // Runs until the next yield; a yielded IEnumerator runs nested at once.
    void Step()
    {
        m_waitFor = null;
        m_until = double.NegativeInfinity;
        while (m_stack.Count > 0 && !m_done)
        {
            IEnumerator top = m_stack.Peek();
            bool moved;
            try { moved = top.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); m_done = true; return; }
            if (!moved) { m_stack.Pop(); continue; }
            object y = top.Current;
            if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
            m_yieldFrame = Time.frameCount;
            if (y is WaitForSeconds w) { m_until = Time.s_time + w.m_Seconds; m_realtime = false; }
            else if (y is WaitForSecondsRealtime r) { m_until = Time.s_realtime + r.waitTime; m_realtime = true; }
            else if (y is Coroutine other) m_waitFor = other;
            return;
        }
        m_done = true;
    }

    bool Ready()
    {
        if (Time.frameCount <= m_yieldFrame) return false;
        if (m_waitFor != null) return m_waitFor.m_done;
        return (m_realtime ? Time.s_realtime : Time.s_time) >= m_until - 1e-6;
    }

    // After Update: resumes every coroutine whose wait is over (coroutines started this pass wait for the next frame).
    internal static void Tick()
    {
        int count = s_running.Count;
        for (int i = 0; i < count; i++)
        {
            Coroutine c = s_running[i];
            if (c.m_done) continue;
            if (Object.IsNull(c.m_owner) || !c.m_owner.m_gameObject.activeInHierarchy) { c.m_done = true; continue; }
            if (c.Ready()) c.Step();
        }
        s_running.RemoveAll(c => c.m_done);
    }
}
