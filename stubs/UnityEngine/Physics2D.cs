// Stand-in for UnityEngine's 2D physics (Unity's 2D physics engine, Box2D, is not here): Physics2D, PhysicsMaterial2D,
// Collision2D. A plain deterministic model; EngineLoop calls Simulate after FixedUpdate at every 0.02 s step:
// - Kinematic bodies take their pending MovePosition; their velocity is their movement since the last step / step.
// - Dynamic bodies: velocity += (gravity * gravityScale + (AddForce forces + enabled ConstantForce2D.force) / mass) * step,
//   then they move by velocity * step. A body's shape is the world box of its enabled solid colliders (its own and its
//   children's without their own body); bodies never turn from contacts (a set angularVelocity turns them while airborne).
// - Surfaces are the segments of enabled solid EdgeCollider2Ds not on dynamic bodies (world space, offset included).
//   Segments steeper than 60 degrees are walls; the others carry from above: a body stands on the highest segment under
//   the centre of its bottom edge that it could have reached this step (swept against the segment's own movement), so a
//   fast slide or fall does not pass through. On it the body loses its velocity into the surface relative to the surface's
//   velocity (a rising surface lifts it), keeps bouncing only above 1 unit/s (max of the bounciness), and Coulomb friction
//   with mu = sqrt(mu1 * mu2) of the sharedMaterials (0.4 without one) acts against its sliding relative to the surface.
//   On flat ground a body launched at v stops after v * v / (2 * mu * g). Past a surface's end it falls. Walls stop
//   a body's box sideways. Dynamic bodies do not meet each other.
// - Pairs need a dynamic body on one side (as in Unity). Contacts (touching = within 0.02 of a surface or wall) send
//   OnCollisionEnter2D/Exit2D(Collision2D); a trigger and another collider whose world boxes overlap send
//   OnTriggerEnter2D/Exit2D(Collider2D); both go to each collider's object and its body's object. A collider disabled or
//   deactivated exits; a destroyed one, or a pair left without a dynamic body (turned kinematic), is dropped silently.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class PhysicsMaterial2D : Object
    {
        [SerializeField] float m_Friction = 0.4f;
        [SerializeField] float m_Bounciness;

        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }

        public float friction { get => m_Friction; set => m_Friction = value; }
        public float bounciness { get => m_Bounciness; set => m_Bounciness = value; }
    }

    public class Collision2D
    {
        internal Collider2D m_collider, m_otherCollider;
        internal Vector2 m_relativeVelocity;

        public Collider2D collider => m_collider;            // the other object's collider
        public Collider2D otherCollider => m_otherCollider;  // the receiver's collider
        public Rigidbody2D rigidbody => m_collider.attachedRigidbody;
        public Rigidbody2D otherRigidbody => m_otherCollider.attachedRigidbody;
        public GameObject gameObject => m_collider.gameObject;
        public Transform transform => m_collider.transform;
        public Vector2 relativeVelocity => m_relativeVelocity;
    }

    public static class Physics2D
    {
        const float Skin = 0.02f;           // touching distance
        const float MaxClimb = 1.75f;       // steepest slope (dy/dx) a body rides; steeper segments are walls
        const float BounceSpeed = 1f;       // slower impacts do not bounce
        const float DefaultFriction = 0.4f;
        const float Eps = 1e-4f;

        struct Segment { public Vector2 a, b, move, velocity; public Collider2D collider; public bool wall; }   // a.x <= b.x
        struct Pair { public Collider2D a, b; public Vector2 relativeVelocity; }                                 // a on a dynamic body
        struct Event { public Pair pair; public string message; public bool collision; }

        static Vector2 s_gravity = new Vector2(0f, -9.81f);
        static readonly List<Rigidbody2D> s_dynamic = new List<Rigidbody2D>();
        static readonly List<Collider2D> s_colliders = new List<Collider2D>();
        static readonly List<Segment> s_segments = new List<Segment>();
        static readonly List<Event> s_events = new List<Event>();
        static List<Pair> s_contacts = new List<Pair>(), s_oldContacts = new List<Pair>();
        static List<Pair> s_triggers = new List<Pair>(), s_oldTriggers = new List<Pair>();
        static readonly List<Rigidbody2D> s_interpolated = new List<Rigidbody2D>();
        static int s_step;
        static float s_stepTime, s_stepLength = 0.02f;

        static Physics2D() { EngineLoop.OnReset += Clear; }

        public static Vector2 gravity { get => s_gravity; set => s_gravity = value; }

        static void Clear()
        {
            s_dynamic.Clear(); s_colliders.Clear(); s_segments.Clear(); s_events.Clear();
            s_contacts.Clear(); s_oldContacts.Clear(); s_triggers.Clear(); s_oldTriggers.Clear(); s_interpolated.Clear();
        }

        public static bool Simulate(float step)
        {
            if (step <= 0f) return false;
            s_step++;
            s_dynamic.Clear(); s_colliders.Clear(); s_segments.Clear();
            foreach (Rigidbody2D rb in s_interpolated)   // back to the physics pose, unless moved meanwhile
            {
                if (rb != null && rb.m_interpShowing && Near(rb.transform.position, rb.m_interpShown)) rb.transform.position = rb.m_interpTo;
                rb.m_interpShowing = false;
            }
            s_interpolated.Clear();

            foreach (Object o in Object.FindObjectsOfType(typeof(Rigidbody2D)))
            {
                Rigidbody2D rb = (Rigidbody2D)o;
                if (rb.m_hasMove)
                {
                    rb.m_hasMove = false;
                    Transform t = rb.transform;
                    t.position = new Vector3(rb.m_movePosition.x, rb.m_movePosition.y, t.position.z);
                }
                rb.m_hasShape = false;
                rb.m_lowest = null;
                rb.m_interpShowing = false;
                if (rb.interpolation != RigidbodyInterpolation2D.None)
                {
                    s_interpolated.Add(rb);
                    rb.m_interpFrom = rb.transform.position;
                    if (rb.isKinematic && rb.m_tracked) rb.m_interpFrom = new Vector3(rb.m_lastPosition.x, rb.m_lastPosition.y, rb.m_interpFrom.z);
                }
                if (!rb.isKinematic)
                {
                    rb.m_tracked = false;
                    rb.m_stepMove = Vector2.zero;
                    s_dynamic.Add(rb);
                    continue;
                }
                Vector2 p = rb.position;
                if (!rb.m_tracked) { rb.m_tracked = true; rb.m_lastPosition = p; }
                rb.m_stepMove = p - rb.m_lastPosition;
                rb.m_velocity = rb.m_stepMove / step;
                rb.m_lastPosition = p;
            }

            foreach (Object o in Object.FindObjectsOfType(typeof(Collider2D)))
            {
                Collider2D c = (Collider2D)o;
                if (!c.enabled) continue;
                Rigidbody2D rb = c.attachedRigidbody;
                c.m_step = s_step;
                c.m_body = rb;
                s_colliders.Add(c);
                if (c.isTrigger) continue;
                if (rb != null && !rb.isKinematic)
                {
                    c.WorldBox(out Vector2 min, out Vector2 max);
                    if (!rb.m_hasShape || min.y < rb.m_shapeMin.y) rb.m_lowest = c;
                    if (!rb.m_hasShape) { rb.m_hasShape = true; rb.m_shapeMin = min; rb.m_shapeMax = max; }
                    else { rb.m_shapeMin = Vector2.Min(rb.m_shapeMin, min); rb.m_shapeMax = Vector2.Max(rb.m_shapeMax, max); }
                }
                else if (c is EdgeCollider2D edge) AddSegments(edge, rb);
            }

            s_contacts.Clear();
            foreach (Rigidbody2D rb in s_dynamic) Integrate(rb, step);
            foreach (Rigidbody2D rb in s_interpolated) rb.m_interpTo = rb.transform.position;
            s_stepTime = Time.time;
            s_stepLength = step;

            s_triggers.Clear();
            for (int i = 0; i < s_colliders.Count; i++)
            {
                Collider2D a = s_colliders[i];
                if (!IsDynamic(a)) continue;
                Box(a, out Vector2 amin, out Vector2 amax);
                for (int j = 0; j < s_colliders.Count; j++)
                {
                    Collider2D b = s_colliders[j];
                    if (j == i || ReferenceEquals(b.m_body, a.m_body) || (!a.isTrigger && !b.isTrigger) || (j < i && IsDynamic(b))) continue;
                    Box(b, out Vector2 bmin, out Vector2 bmax);
                    if (amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y)
                        s_triggers.Add(new Pair { a = a, b = b });
                }
            }

            // Work out every message before sending any: receivers may move, disable or destroy things.
            s_events.Clear();
            Ended(s_oldContacts, s_contacts, "OnCollisionExit2D", true);
            Ended(s_oldTriggers, s_triggers, "OnTriggerExit2D", false);
            Started(s_oldContacts, s_contacts, "OnCollisionEnter2D", true);
            Started(s_oldTriggers, s_triggers, "OnTriggerEnter2D", false);
            List<Pair> swap = s_oldContacts; s_oldContacts = s_contacts; s_contacts = swap;
            swap = s_oldTriggers; s_oldTriggers = s_triggers; s_triggers = swap;
            // s_old* now hold this step's pairs (read by Touching).
            for (int i = 0; i < s_events.Count; i++)
            {
                Event e = s_events[i];
                Send(e.pair.a, e.pair.b, e, e.pair.relativeVelocity);
                Send(e.pair.b, e.pair.a, e, -e.pair.relativeVelocity);
            }
            s_events.Clear();
            return true;
        }

        // Engine hook (EngineLoop.Frame, after the fixed steps, before Update): bodies with interpolation show the pose
        // between their last two steps, (Time.time - time of the last step) / step of the way, as Unity does.
        internal static void InterpolateTransforms()
        {
            float alpha = Mathf.Clamp01((Time.time - s_stepTime) / s_stepLength);
            foreach (Rigidbody2D rb in s_interpolated)
            {
                if (rb == null) continue;
                Transform t = rb.transform;
                Vector3 now = t.position;
                if (!Near(now, rb.m_interpTo) && !(rb.m_interpShowing && Near(now, rb.m_interpShown))) { rb.m_interpShowing = false; continue; }
                rb.m_interpShown = Vector3.Lerp(rb.m_interpFrom, rb.m_interpTo, alpha);
                rb.m_interpShowing = true;
                t.position = rb.m_interpShown;
            }
        }

        static bool Near(Vector3 a, Vector3 b) => Mathf.Abs(a.x - b.x) < 1e-4f && Mathf.Abs(a.y - b.y) < 1e-4f && Mathf.Abs(a.z - b.z) < 1e-4f;

        // Current contacts and trigger overlaps of c: with that collider, or (other == null) with any collider on layerMask.
        internal static bool Touching(Collider2D c, Collider2D other, int layerMask)
        {
            return Touching(s_oldContacts, c, other, layerMask) || Touching(s_oldTriggers, c, other, layerMask);
        }

        static bool Touching(List<Pair> pairs, Collider2D c, Collider2D other, int layerMask)
        {
            foreach (Pair p in pairs)
            {
                Collider2D o = ReferenceEquals(p.a, c) ? p.b : ReferenceEquals(p.b, c) ? p.a : null;
                if (o == null) continue;
                if (other != null ? ReferenceEquals(o, other) : ((1 << o.gameObject.layer) & layerMask) != 0) return true;
            }
            return false;
        }

        static bool Live(Collider2D c) => c.m_step == s_step;
        static bool IsDynamic(Collider2D c) => Live(c) && c.m_body != null && !c.m_body.isKinematic;

        static void Box(Collider2D c, out Vector2 min, out Vector2 max)
        {
            if (c.m_boxStep != s_step)
            {
                c.WorldBox(out c.m_boxMin, out c.m_boxMax);
                c.m_boxStep = s_step;
            }
            min = c.m_boxMin;
            max = c.m_boxMax;
        }

        static void AddSegments(EdgeCollider2D edge, Rigidbody2D rb)
        {
            Vector2[] points = edge.RawPoints;
            if (points.Length < 2) return;
            Transform t = edge.transform;
            Vector2 offset = edge.offset, prev = Vector2.zero;
            for (int i = 0; i < points.Length; i++)
            {
                Vector3 w = t.TransformPoint(new Vector3(points[i].x + offset.x, points[i].y + offset.y, 0f));
                Vector2 p = new Vector2(w.x, w.y);
                if (i > 0 && p != prev)
                {
                    Segment s = new Segment { a = prev.x <= p.x ? prev : p, b = prev.x <= p.x ? p : prev, collider = edge };
                    if (rb != null) { s.move = rb.m_stepMove; s.velocity = rb.m_velocity; }
                    s.wall = Mathf.Abs(s.b.y - s.a.y) > MaxClimb * (s.b.x - s.a.x);
                    s_segments.Add(s);
                }
                prev = p;
            }
        }

        static void Integrate(Rigidbody2D rb, float dt)
        {
            Vector2 force = rb.m_force;
            rb.m_force = Vector2.zero;
            ConstantForce2D constant = rb.GetComponent<ConstantForce2D>();
            if (constant != null && constant.enabled) force += constant.force;
            Vector2 v = rb.m_velocity + (s_gravity * rb.gravityScale + force / rb.mass) * dt;

            Transform t = rb.transform;
            Vector3 pos = t.position;
            Vector2 p0 = new Vector2(pos.x, pos.y), p1 = p0 + v * dt;
            bool touching = false;
            if (rb.m_hasShape)
            {
                Vector2 min = rb.m_shapeMin, max = rb.m_shapeMax, before = v;
                Vector2 foot = new Vector2((min.x + max.x) * 0.5f - p0.x, min.y - p0.y);   // bottom centre, body-relative
                Vector2 b0 = p0 + foot;
                float depth = 0.3f * (max.y - min.y);                                        // sunk this far: pushed back up
                int s = Support(b0, p1 + foot, depth), resolved = -1;
                bool landing = false;
                if (s >= 0 && p1.y + foot.y - Height(s_segments[s], p1.x + foot.x) <= Skin)
                {
                    landing = Resolve(ref v, s, rb.m_lowest);
                    resolved = s;
                    p1 = p0 + v * dt;
                }
                touching = Walls(rb, min, max, p0, ref p1, ref v, before);
                s = Support(b0, p1 + foot, depth);
                if (s >= 0)
                {
                    Segment seg = s_segments[s];
                    float y = Height(seg, p1.x + foot.x), gap = p1.y + foot.y - y;
                    if (gap < 0f || landing) { p1.y = y - foot.y; gap = 0f; }
                    if (gap <= Skin)
                    {
                        touching = true;
                        if (s != resolved) Resolve(ref v, s, rb.m_lowest);
                        AddContact(rb.m_lowest, seg.collider, before - seg.velocity);
                    }
                }
            }
            t.position = new Vector3(p1.x, p1.y, pos.z);
            rb.m_velocity = v;
            if (touching) rb.m_angularVelocity = 0f;
            else if (rb.m_angularVelocity != 0f) rb.rotation = rb.rotation + rb.m_angularVelocity * dt;
        }

        static float Height(Segment s, float x)
        {
            float dx = s.b.x - s.a.x;
            return dx <= 1e-6f ? Mathf.Max(s.a.y, s.b.y) : s.a.y + (s.b.y - s.a.y) * ((x - s.a.x) / dx);
        }

        // The highest non-wall segment under the foot b1 that the foot (at b0 a step ago) could reach: relative to the
        // segment's own movement, at most Skin plus the climb of a 60 degree slope above it (or depth below it).
        static int Support(Vector2 b0, Vector2 b1, float depth)
        {
            int best = -1;
            float bestY = float.NegativeInfinity;
            for (int i = 0; i < s_segments.Count; i++)
            {
                Segment s = s_segments[i];
                if (s.wall || b1.x < s.a.x || b1.x > s.b.x) continue;
                float y = Height(s, b1.x);
                float reach = Mathf.Max(b0.y + s.move.y + depth, b1.y) + Skin + Mathf.Abs(b1.x - b0.x - s.move.x) * MaxClimb;
                if (y <= reach && y > bestY) { best = i; bestY = y; }
            }
            return best;
        }

        // Removes the velocity into the segment (relative to its velocity) and applies friction; true if it was approaching.
        static bool Resolve(ref Vector2 v, int index, Collider2D own)
        {
            Segment s = s_segments[index];
            Vector2 tangent = (s.b - s.a).normalized, normal = new Vector2(-tangent.y, tangent.x);
            Vector2 rel = v - s.velocity;
            float vn = Vector2.Dot(rel, normal);
            if (vn >= 0f) return false;
            float jn = -vn;
            if (jn > BounceSpeed) jn *= 1f + Bounciness(own, s.collider);
            rel += normal * jn;
            float vt = Vector2.Dot(rel, tangent), limit = Friction(own, s.collider) * jn;
            rel -= tangent * (Mathf.Abs(vt) <= limit ? vt : (vt > 0f ? limit : -limit));
            v = rel + s.velocity;
            return true;
        }

        // Walls stop the box sideways (relative to the wall's movement); true if the box touches one.
        static bool Walls(Rigidbody2D rb, Vector2 min, Vector2 max, Vector2 p0, ref Vector2 p1, ref Vector2 v, Vector2 before)
        {
            bool touching = false;
            for (int i = 0; i < s_segments.Count; i++)
            {
                Segment s = s_segments[i];
                if (!s.wall) continue;
                float dx = p1.x - p0.x, dy = p1.y - p0.y;
                if (max.y + dy <= Mathf.Min(s.a.y, s.b.y) || min.y + dy + Skin >= Mathf.Max(s.a.y, s.b.y)) continue;
                float newMin = min.x + dx, newMax = max.x + dx, push = 0f;
                if (max.x + s.move.x <= s.a.x + Eps && newMax > s.a.x) push = s.a.x - newMax;
                else if (min.x + s.move.x >= s.b.x - Eps && newMin < s.b.x) push = s.b.x - newMin;
                else if ((newMax > s.a.x || newMax < s.a.x - Skin) && (newMin < s.b.x || newMin > s.b.x + Skin)) continue;
                if (push != 0f)
                {
                    p1.x += push;
                    float rel = v.x - s.velocity.x;
                    if (rel * push < 0f)
                        v.x = s.velocity.x - (Mathf.Abs(rel) > BounceSpeed ? Bounciness(rb.m_lowest, s.collider) * rel : 0f);
                }
                touching = true;
                AddContact(rb.m_lowest, s.collider, before - s.velocity);
            }
            return touching;
        }

        static float Friction(Collider2D a, Collider2D b)
        {
            float fa = a.sharedMaterial != null ? a.sharedMaterial.friction : DefaultFriction;
            float fb = b.sharedMaterial != null ? b.sharedMaterial.friction : DefaultFriction;
            return Mathf.Sqrt(Mathf.Max(0f, fa * fb));
        }

        static float Bounciness(Collider2D a, Collider2D b)
        {
            return Mathf.Max(a.sharedMaterial != null ? a.sharedMaterial.bounciness : 0f, b.sharedMaterial != null ? b.sharedMaterial.bounciness : 0f);
        }

        static void AddContact(Collider2D a, Collider2D b, Vector2 relativeVelocity)
        {
            if (Contains(s_contacts, a, b)) return;
            s_contacts.Add(new Pair { a = a, b = b, relativeVelocity = relativeVelocity });
        }

        static bool Contains(List<Pair> pairs, Collider2D a, Collider2D b)
        {
            foreach (Pair p in pairs)
                if ((ReferenceEquals(p.a, a) && ReferenceEquals(p.b, b)) || (ReferenceEquals(p.a, b) && ReferenceEquals(p.b, a))) return true;
            return false;
        }

        static void Ended(List<Pair> before, List<Pair> now, string message, bool collision)
        {
            foreach (Pair p in before)
            {
                if (Contains(now, p.a, p.b) || p.a == null || p.b == null) continue;              // still on, or destroyed
                if (Live(p.a) && Live(p.b) && !IsDynamic(p.a) && !IsDynamic(p.b)) continue;      // turned kinematic
                s_events.Add(new Event { pair = p, message = message, collision = collision });
            }
        }

        static void Started(List<Pair> before, List<Pair> now, string message, bool collision)
        {
            foreach (Pair p in now)
                if (!Contains(before, p.a, p.b)) s_events.Add(new Event { pair = p, message = message, collision = collision });
        }

        static void Send(Collider2D self, Collider2D other, Event e, Vector2 relativeVelocity)
        {
            if (self == null) return;
            object arg = e.collision
                ? new Collision2D { m_collider = other, m_otherCollider = self, m_relativeVelocity = relativeVelocity }
                : (object)other;
            GameObject go = self.gameObject;
            go.SendMessage(e.message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody2D rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != go) rb.gameObject.SendMessage(e.message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
