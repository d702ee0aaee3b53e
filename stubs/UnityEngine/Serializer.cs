// Stand-in for Unity's serializer as used by Object.Instantiate (the Unity engine is not here): copies serialized fields,
// remaps references inside the cloned hierarchy and fills serialized nulls with empty values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

internal static class Serializer
{
    /// <summary>
    /// Nested [Serializable] classes are copied or filled only down to depth 8 here, while Unity's
    /// serializer goes down to a depth of 10.
    /// </summary>
    const int MaxDepth = 8;
    static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
    static readonly Dictionary<Type, bool> s_serializable = new Dictionary<Type, bool>(),
        s_plain = new Dictionary<Type, bool>(), s_refs = new Dictionary<Type, bool>();

    internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
    {
        if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
        GameObject source = original is GameObject g ? g : (original as Component)?.m_gameObject;
        if (source == null)
        {
            Object copy = (Object)New(original.GetType());
            CopyFields(original, copy, map, 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        var pairs = new List<(Component, Component)>();
        GameObject clone = CloneTree(source, null, map, pairs);
        clone.name = source.name + "(Clone)";
        foreach ((Component from, Component to) in pairs)
        {
            CopyFields(from, to, map, 0);
            to.m_filled = true;
        }
        Transform t = clone.m_transform;
        if (position.HasValue) { t.m_LocalPosition = position.Value; t.m_LocalRotation = rotation.Value; }
        Engine.Activate(clone);
        return map[original];
    }

    static GameObject CloneTree(GameObject source, GameObject parent, Dictionary<object, Object> map, List<(Component, Component)> pairs)
    {
        var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
        go.m_activeSelf = source.m_activeSelf;
        Transform st = source.m_transform, t = go.m_transform;
        map[source] = go;
        map[st] = t;
        t.m_LocalPosition = st.m_LocalPosition;
        t.m_LocalRotation = st.m_LocalRotation;
        t.m_LocalScale = st.m_LocalScale;
        if (parent != null)
        {
            t.m_parent = parent.m_transform;
            parent.m_transform.m_children.Add(t);
        }
        foreach (Component c in source.m_components)
        {
            if (c is Transform || c.m_destroyed) continue;
            Component copy = Engine.Create(c.GetType(), go);
            go.m_components.Add(copy);
            map[c] = copy;
            pairs.Add((c, copy));
        }
        foreach (Transform child in st.m_children) CloneTree(child.m_gameObject, go, map, pairs);
        return go;
    }

    // Serialized fields: public or [SerializeField], instance, not readonly/[NonSerialized], of a type Unity serializes.
    static FieldInfo[] Fields(Type type)
    {
        if (s_fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
        var list = new List<FieldInfo>();
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(flags))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType))
                    list.Add(f);
        return s_fields[type] = list.ToArray();
    }

    static bool Serializable(Type t)
    {
        if (s_serializable.TryGetValue(t, out bool ok)) return ok;
        s_serializable[t] = false;   // guards recursion
        // Unity serializes only its built-in structs and those marked [Serializable], and leaves
        // out arrays and lists whose elements are arrays or lists; this stub accepts any struct
        // and those nested collections too.
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) ok = true;
        else if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsByRef) ok = false;
        else if (t.IsValueType) ok = true;
        else if (t.IsArray) ok = t.GetArrayRank() == 1 && Serializable(t.GetElementType());
        else if (IsList(t)) ok = Serializable(t.GetGenericArguments()[0]);
        else ok = PlainClass(t);
        return s_serializable[t] = ok;
    }

    static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

    // A [Serializable] class of the game or a stand-in (UnityEvent, AnimationCurve ...), not a UnityEngine.Object.
    static bool PlainClass(Type t)
    {
        if (s_plain.TryGetValue(t, out bool ok)) return ok;
        ok = t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        return s_plain[t] = ok;
    }

    static object New(Type t)
    {
        try { return Activator.CreateInstance(t, true); }
        catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
    }

    static void CopyFields(object from, object to, Dictionary<object, Object> map, int depth)
    {
        foreach (FieldInfo f in Fields(from.GetType()))
            f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth));
    }

    static object Copy(object v, Type declared, Dictionary<object, Object> map, int depth)
    {
        if (v == null) return Empty(declared, depth);
        if (v is Object o) return map.TryGetValue(o, out Object clone) ? clone : o;
        Type t = v.GetType();
        if (t.IsPrimitive || t.IsEnum || v is string) return v;
        if (t.IsValueType)
        {
            if (HasReferences(t)) CopyFields(v, v, map, depth);   // v is a fresh box
            return v;
        }
        if (v is Array a)
        {
            Type e = t.GetElementType();
            if (Simple(e)) return a.Clone();
            Array copy = Array.CreateInstance(e, a.Length);
            for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), e, map, depth), i);
            return copy;
        }
        if (IsList(t))
        {
            Type e = t.GetGenericArguments()[0];
            var copy = (IList)Activator.CreateInstance(t);
            foreach (object item in (IList)v) copy.Add(Simple(e) ? item : Copy(item, e, map, depth));
            return copy;
        }
        if (depth >= MaxDepth || !PlainClass(t)) return null;
        // The copy is made with the value's runtime type and that type's fields, whereas Unity
        // serializes such a field by its declared type, so a derived instance comes back as the
        // declared class.
        object n = New(t);
        CopyFields(v, n, map, depth + 1);
        return n;
    }

    static bool Simple(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && !HasReferences(t));
    static bool HasReferences(Type t)
    {
        if (!t.IsValueType) return true;
        if (t.IsPrimitive || t.IsEnum) return false;
        if (s_refs.TryGetValue(t, out bool r)) return r;
        s_refs[t] = false;   // guards recursion
        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (HasReferences(f.FieldType)) { r = true; break; }
        return s_refs[t] = r;
    }

    static object Empty(Type t, int depth)
    {
        if (t == typeof(string)) return "";
        if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
        if (IsList(t)) return Activator.CreateInstance(t);
        if (depth >= MaxDepth || !PlainClass(t)) return null;
        object n = New(t);
        FillNulls(n, depth + 1);
        return n;
    }

    // What Unity's deserializer guarantees: serialized strings, arrays, lists and [Serializable] classes are never null.
    internal static void FillNulls(Component c)
    {
        c.m_filled = true;
        FillNulls(c, 0);
    }

    static void FillNulls(object o, int depth)
    {
        foreach (FieldInfo f in Fields(o.GetType()))
        {
            Type t = f.FieldType;
            if (t.IsValueType || typeof(Object).IsAssignableFrom(t)) continue;
            object v = f.GetValue(o);
            if (v == null) f.SetValue(o, Empty(t, depth));
            else if (depth < MaxDepth && PlainClass(v.GetType())) FillNulls(v, depth + 1);
            else if (depth < MaxDepth && v is IList list && !(v is string))
                foreach (object item in list) if (item != null && PlainClass(item.GetType())) FillNulls(item, depth + 1);
        }
    }
}
