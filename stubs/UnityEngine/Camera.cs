// Stand-in for UnityEngine's Camera and Canvas (the Unity engine is not here): an orthographic camera mapping screen
// pixels to world units with its transform, orthographicSize and aspect; a Canvas that keeps its settings.
namespace UnityEngine;

public class Camera : Behaviour
{
    [SerializeField] bool m_Orthographic = true;
    [SerializeField] float m_OrthographicSize = 5f;
    [SerializeField] float m_Aspect = -1f;

    public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
    public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
    public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)Screen.width / Screen.height; set => m_Aspect = value; }

    // The enabled camera of an active scene object tagged "MainCamera" (else named "Main Camera").
    public static Camera main
    {
        get
        {
            Camera named = null;
            foreach (GameObject go in Engine.Objects)
            {
                if (go.m_asset || !go.activeInHierarchy) continue;
                Camera c = go.GetComponent<Camera>();
                if (c == null || !c.enabled) continue;
                if (go.CompareTag("MainCamera")) return c;
                if (named == null && go.name == "Main Camera") named = c;
            }
            return named;
        }
    }

    // Orthographic projection (z = distance along the camera's forward axis).
    public Vector3 ScreenToWorldPoint(Vector3 p)
    {
        float h = m_OrthographicSize, w = h * aspect;
        var local = new Vector3((p.x / Screen.width * 2f - 1f) * w, (p.y / Screen.height * 2f - 1f) * h, p.z);
        return transform.position + transform.rotation * local;
    }
}

public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

public sealed class Canvas : Behaviour
{
    [SerializeField] RenderMode m_RenderMode;
    [SerializeField] Camera m_Camera;
    [SerializeField] float m_PlaneDistance = 100f;
    [SerializeField] int m_SortingOrder;

    public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
    public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
    public float planeDistance { get => m_PlaneDistance; set => m_PlaneDistance = value; }
    public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
}
