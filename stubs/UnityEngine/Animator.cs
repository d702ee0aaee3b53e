// Stand-in for UnityEngine's Animator, AnimatorStateInfo, StateMachineBehaviour and ScriptableObject (the Unity engine is
// not here). No animation is played: the stand-in-only StateLength/StateBehaviours give the animator one timed state.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    public static ScriptableObject CreateInstance(Type type)
    {
        var o = (ScriptableObject)Activator.CreateInstance(type, true);
        o.name = "";
        return o;
    }
}

public struct AnimatorStateInfo { }

public abstract class StateMachineBehaviour : ScriptableObject
{
    public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
}

public class Animator : Behaviour
{
    internal static readonly List<Animator> s_running = new List<Animator>();

    // Stand-in-only: when the animator becomes enabled (active in the scene), or SetTrigger/Play is called while it is
    // enabled, its state (re)starts; StateLength seconds (unscaled) later OnStateExit is called on each of StateBehaviours.
    public float StateLength;
    public List<StateMachineBehaviour> StateBehaviours = new List<StateMachineBehaviour>();

    [SerializeField] float m_Speed = 1f;
    double m_stateTime;
    bool m_running;

    public float speed { get => m_Speed; set => m_Speed = value; }

    public void SetTrigger(string name) => Restart();
    public void ResetTrigger(string name) { }
    public void Play(string stateName) => Restart();
    public void Play(string stateName, int layer) => Restart();
    public void Play(string stateName, int layer, float normalizedTime) => Restart();

    void Restart()
    {
        if (enabled) StartState();
    }

    internal override void OnEngineEnable() => StartState();
    internal override void OnEngineDisable() => m_running = false;

    void StartState()
    {
        m_running = StateLength > 0f && StateBehaviours != null && StateBehaviours.Count > 0;
        m_stateTime = 0;
        if (m_running && !s_running.Contains(this)) s_running.Add(this);
    }

    internal static void Tick(float deltaTime)
    {
        foreach (Animator a in s_running.ToArray())
        {
            if (!a.m_running || a.m_destroyed || a.m_gameObject.m_asset || !a.m_enabledNow || !a.m_gameObject.activeInHierarchy) continue;
            a.m_stateTime += deltaTime;
            if (a.m_stateTime < a.StateLength - 1e-5) continue;
            a.m_running = false;
            foreach (StateMachineBehaviour b in a.StateBehaviours.ToArray())
            {
                if (b == null) continue;
                try { b.OnStateExit(a, default(AnimatorStateInfo), 0); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
        s_running.RemoveAll(a => !a.m_running || a.m_destroyed);
    }
}
