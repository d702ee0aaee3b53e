// Stand-in for UnityEngine's renderer types (the Unity engine is not here): Texture, Texture2D, Shader, Material,
// Mesh, Renderer, MeshRenderer, MeshFilter, SpriteRenderer. Nothing is drawn; they keep the values set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, Texture> s_textures = new Dictionary<string, Texture>();
        static readonly Dictionary<string, Color> s_colors = new Dictionary<string, Color>();
        static readonly Dictionary<string, float> s_floats = new Dictionary<string, float>();

        static Shader()
        {
            EngineLoop.OnReset += () => { s_shaders.Clear(); s_textures.Clear(); s_colors.Clear(); s_floats.Clear(); };
        }

        // Every name is found (one shader object per name).
        public static Shader Find(string name)
        {
            // Unity's Shader.Find gives null for a name with no shader, but here an unknown name
            // makes and stores a new shader, so a missing shader is never reported.
            if (!s_shaders.TryGetValue(name, out Shader s) || s == null) s_shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalTexture(string name, Texture value) { s_textures[name] = value; }
        public static void SetGlobalColor(string name, Color value) { s_colors[name] = value; }
        public static void SetGlobalFloat(string name, float value) { s_floats[name] = value; }
        public static Color GetGlobalColor(string name) => s_colors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f);
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        internal Renderer m_owner; // the renderer that made this instance (Renderer.material)

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (var kv in source.m_colors) m_colors[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string name, Color value) { m_colors[name] = value; }
        // A colour never set reads white (the shaders' usual default).
        public Color GetColor(string name) => m_colors.TryGetValue(name, out Color c) ? c : Color.white;
    }

    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        Vector2[] m_uv = new Vector2[0];
        Vector2[] m_uv2 = new Vector2[0];
        Color[] m_colors = new Color[0];
        int[] m_triangles = new int[0];

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        // Getters and setters copy the arrays, as Unity.
        public Vector3[] vertices { get { return Copy(m_vertices); } set { m_vertices = Copy(value); } }
        public Vector3[] normals { get { return Copy(m_normals); } set { m_normals = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_uv); } set { m_uv = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_uv2); } set { m_uv2 = Copy(value); } }
        public Color[] colors { get { return Copy(m_colors); } set { m_colors = Copy(value); } }
        // Assigning triangles recalculates the bounds, as Unity.
        public int[] triangles { get { return Copy(m_triangles); } set { m_triangles = Copy(value); RecalculateBounds(); } }
        public int vertexCount => m_vertices.Length;
        public Bounds bounds { get; set; }

        public void Clear()
        {
            m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_uv = new Vector2[0]; m_uv2 = new Vector2[0];
            m_colors = new Color[0]; m_triangles = new int[0]; bounds = default(Bounds);
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = default(Bounds); return; }
            Vector3 min = m_vertices[0], max = m_vertices[0];
            foreach (Vector3 v in m_vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        // Each vertex gets the normalized sum of the normals of the triangles that use it.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
                Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]).normalized;
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_normals = n;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }

        Material[] Slots => m_Materials ?? (m_Materials = new Material[0]);

        public Material sharedMaterial
        {
            get { return Slots.Length > 0 ? Slots[0] : null; }
            set { if (Slots.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get { return (Material[])Slots.Clone(); } set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); } }

        // The first get makes a copy owned by this renderer ("<name> (Instance)"), kept for later gets.
        public Material material
        {
            get { return Slots.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get
            {
                Material[] r = new Material[Slots.Length];
                for (int i = 0; i < r.Length; i++) r[i] = Own(i);
                return r;
            }
            set { sharedMaterials = value; }
        }

        Material Own(int i)
        {
            Material m = m_Materials[i];
            if (m != null && !ReferenceEquals(m.m_owner, this))
            {
                m = new Material(m) { name = m.name + " (Instance)", m_owner = this };
                m_Materials[i] = m;
            }
            return m;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_FlipX;
        [SerializeField] private bool m_FlipY;

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }
        public bool flipY { get { return m_FlipY; } set { m_FlipY = value; } }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        // Unlike Unity, mesh does not make a per-filter copy: it is the same as sharedMesh.
        public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }
}
