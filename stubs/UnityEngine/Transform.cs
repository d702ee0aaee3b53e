// Stand-in for UnityEngine's Transform (the Unity engine is not here): local/world position, rotation and scale, hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Enumerates a copy of the child list taken when enumeration starts. Children added or removed
/// during a foreach therefore don't change the loop in this stub, unlike Unity, whose enumerator
/// reads the live children by index.
/// </summary>
public class Transform : Component, IEnumerable
{
    internal Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
    internal Quaternion m_LocalRotation = Quaternion.identity;
    internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);
    internal Transform m_parent;
    internal readonly List<Transform> m_children = new List<Transform>();

    internal Transform() { }

    public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
    public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
    public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
    public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value.x, value.y, value.z); }

    public Vector3 position
    {
        get => m_parent == null ? m_LocalPosition : m_parent.TransformPoint(m_LocalPosition);
        set => m_LocalPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => m_parent == null ? m_LocalRotation : m_parent.rotation * m_LocalRotation;
        set => m_LocalRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }
    public Vector3 lossyScale => m_parent == null ? m_LocalScale : Mul(m_parent.lossyScale, m_LocalScale);
    public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
    public Vector3 up => rotation * new Vector3(0f, 1f, 0f);
    public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);

    public Vector3 TransformPoint(Vector3 p)
    {
        for (Transform t = this; t != null; t = t.m_parent) p = t.m_LocalRotation * Mul(p, t.m_LocalScale) + t.m_LocalPosition;
        return p;
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        if (m_parent != null) p = m_parent.InverseTransformPoint(p);
        return Div(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition), m_LocalScale);
    }
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Matrix4x4 localToWorldMatrix => m_parent == null ? Local : m_parent.localToWorldMatrix * Local;
    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
    Matrix4x4 Local => Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);

    static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    static float D(float a, float b) => b == 0f ? 0f : a / b;
    static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(D(a.x, b.x), D(a.y, b.y), D(a.z, b.z));

    public Transform parent { get => m_parent; set => SetParent(value, true); }
    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (ReferenceEquals(p, m_parent)) return;
        for (Transform t = p; t != null; t = t.m_parent)
            if (t == this) { Debug.LogError("Cannot parent " + name + " under itself or a child"); return; }
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        GameObject go = m_gameObject;
        bool wasAsset = go.m_asset, was = go.activeInHierarchy;
        m_parent?.m_children.Remove(this);
        m_parent = p;
        p?.m_children.Add(this);
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            m_LocalScale = p == null ? ws : Div(ws, p.lossyScale);
        }
        bool asset = p != null ? p.m_gameObject.m_asset : wasAsset;
        if (asset != wasAsset) Engine.SetAsset(go, asset);
        Engine.ActiveChanged(go, was && !wasAsset, go.activeInHierarchy && !asset);
    }

    public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
    public int childCount => m_children.Count;
    public Transform GetChild(int index) => m_children[index];
    /// <summary>
    /// A root always reports index 0 here, and SetSiblingIndex ignores a root. In Unity, root
    /// objects keep an order among the scene's roots that both calls read and change.
    /// </summary>
    public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
    public void SetSiblingIndex(int index)
    {
        if (m_parent == null) return;
        List<Transform> list = m_parent.m_children;
        list.Remove(this);
        list.Insert(System.Math.Max(0, System.Math.Min(index, list.Count)), this);
    }

    // Direct children by name (inactive too); "a/b" descends one level per part.
    public Transform Find(string n)
    {
        Transform t = this;
        foreach (string part in n.Split('/'))
        {
            if (part.Length == 0) continue;
            Transform found = null;
            foreach (Transform c in t.m_children) if (c.m_gameObject.name == part) { found = c; break; }
            if (found == null) return null;
            t = found;
        }
        return t;
    }

    public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
}
