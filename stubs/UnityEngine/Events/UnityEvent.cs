// Stand-in for UnityEngine.Events' UnityAction and UnityEvent (the Unity engine is not here): runtime listeners as
// in Unity, plus the stand-in-only AddPersistentListener for what the Unity editor wires in the Inspector.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class PersistentListener
    {
        [SerializeField] internal Object m_target;
        [SerializeField] internal string m_methodName;
        [SerializeField] internal string m_stringArgument;
    }

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] private List<PersistentListener> m_persistentCalls = new List<PersistentListener>();
        [NonSerialized] private List<UnityAction> m_runtimeCalls = new List<UnityAction>();

        List<PersistentListener> Persistent => m_persistentCalls ?? (m_persistentCalls = new List<PersistentListener>());
        List<UnityAction> Runtime => m_runtimeCalls ?? (m_runtimeCalls = new List<UnityAction>());

        public void AddListener(UnityAction call) { Runtime.Add(call); }
        public void RemoveListener(UnityAction call) { Runtime.Remove(call); }

        // Stand-in-only: a call wired in the editor - the method (public or private, no arguments) of the target,
        // by name. Serialized, so Instantiate copies it and points it at the clone of the target.
        public void AddPersistentListener(Object target, string methodName, string stringArgument = null)
        {
            Persistent.Add(new PersistentListener { m_target = target, m_methodName = methodName, m_stringArgument = stringArgument });
        }


        // Persistent calls first (a destroyed target is skipped), then runtime listeners, as Unity.
        public void Invoke()
        {
            foreach (PersistentListener call in Persistent.ToArray())
            {
                if (call.m_target == null) continue;
                bool noArgument = string.IsNullOrEmpty(call.m_stringArgument);
                FindMethod(call.m_target.GetType(), call.m_methodName, noArgument ? Type.EmptyTypes : new[] { typeof(string) })
                    .Invoke(call.m_target, noArgument ? null : new object[] { call.m_stringArgument });
            }
            foreach (UnityAction action in Runtime.ToArray()) action();
        }

        static MethodInfo FindMethod(Type type, string name, Type[] parameters)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, parameters, null);
                if (m != null) return m;
            }
            throw new MissingMethodException(type.FullName, name);
        }
    }
}
