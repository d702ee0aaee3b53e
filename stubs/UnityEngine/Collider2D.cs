// Stand-in for UnityEngine's 2D colliders (Unity's 2D physics, Box2D, is not here): Collider2D, EdgeCollider2D,
// PolygonCollider2D, BoxCollider2D. Shapes keep their points; world bounds are the transformed local box; touching is
// answered from the last Physics2D.Simulate step (see Physics2D.cs for the model).
namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] PhysicsMaterial2D m_Material;
        [SerializeField] Vector2 m_Offset;

        // Scratch of the current Physics2D step (not serialized).
        internal int m_step = -1, m_boxStep = -1;
        internal Rigidbody2D m_body;
        internal Vector2 m_boxMin, m_boxMax;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        // Friction is read at every step, so a new material takes effect at once.
        public PhysicsMaterial2D sharedMaterial { get => m_Material; set => m_Material = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        // The Rigidbody2D on this object or the nearest parent.
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                WorldBox(out Vector2 min, out Vector2 max);
                return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, transform.position.z),
                    new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        // From the contacts and trigger overlaps of the last physics step.
        public bool IsTouchingLayers(int layerMask = -1) => Physics2D.Touching(this, null, layerMask);
        public bool IsTouching(Collider2D collider) => Physics2D.Touching(this, collider, -1);

        // Local box of the shape, offset included.
        internal abstract void LocalBox(out Vector2 min, out Vector2 max);

        // World axis-aligned box: the local box's corners through the transform (x, y only).
        internal void WorldBox(out Vector2 min, out Vector2 max)
        {
            LocalBox(out Vector2 a, out Vector2 b);
            Transform t = transform;
            min = max = t.TransformPoint(new Vector3(a.x, a.y, 0f));
            Grow(ref min, ref max, t.TransformPoint(new Vector3(b.x, a.y, 0f)));
            Grow(ref min, ref max, t.TransformPoint(new Vector3(a.x, b.y, 0f)));
            Grow(ref min, ref max, t.TransformPoint(new Vector3(b.x, b.y, 0f)));
        }

        internal static void Grow(ref Vector2 min, ref Vector2 max, Vector3 p)
        {
            if (p.x < min.x) min.x = p.x;
            if (p.y < min.y) min.y = p.y;
            if (p.x > max.x) max.x = p.x;
            if (p.y > max.y) max.y = p.y;
        }

        internal void PointsBox(Vector2[] points, out Vector2 min, out Vector2 max)
        {
            min = max = offset;
            if (points == null || points.Length == 0) return;
            min = max = points[0] + offset;
            foreach (Vector2 p in points) Grow(ref min, ref max, p + offset);
        }
    }

    // Segments between consecutive points (collider-local); bodies rest on them from above (edgeRadius is not modelled).
    public sealed class EdgeCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points
        {
            get => (Vector2[])m_Points.Clone();
            set => m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }
        public int pointCount => m_Points.Length;
        public int edgeCount => m_Points.Length < 2 ? 0 : m_Points.Length - 1;

        internal Vector2[] RawPoints => m_Points;
        internal override void LocalBox(out Vector2 min, out Vector2 max) => PointsBox(m_Points, out min, out max);
    }

    // One path; for contacts and triggers only its box counts.
    public sealed class PolygonCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        public Vector2[] points
        {
            get => (Vector2[])m_Points.Clone();
            set => m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }
        public int pathCount => 1;

        internal override void LocalBox(out Vector2 min, out Vector2 max) => PointsBox(m_Points, out min, out max);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = new Vector2(1f, 1f);

        public Vector2 size { get => m_Size; set => m_Size = value; }

        internal override void LocalBox(out Vector2 min, out Vector2 max)
        {
            Vector2 h = new Vector2(Mathf.Abs(m_Size.x) * 0.5f, Mathf.Abs(m_Size.y) * 0.5f);
            min = offset - h;
            max = offset + h;
        }
    }
}
