// Stand-in for UnityEngine's Rigidbody2D and ConstantForce2D (Unity's 2D physics, Box2D, is not here).
// The body's position and rotation are its transform's (world). Dynamic bodies are moved by Physics2D.Simulate;
// kinematic ones only by MovePosition (applied at the next step) or their transform, with the velocity derived
// from that movement. Bodies are not turned by contacts; a set angularVelocity turns a body only while airborne.
// With interpolation set, between steps the transform shows the pose between the last two steps (as in Unity).
namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_GravityScale = 1f;
        [SerializeField] bool m_IsKinematic;
        [SerializeField] Vector2 m_CenterOfMass;
        [SerializeField] CollisionDetectionMode2D m_CollisionDetection;
        [SerializeField] RigidbodyInterpolation2D m_Interpolate;

        // Runtime state (not serialized, as in Unity).
        internal Vector2 m_velocity, m_force, m_movePosition, m_lastPosition, m_stepMove;
        internal float m_angularVelocity;
        internal bool m_hasMove, m_tracked;
        // Scratch of the current step: the box of the body's solid colliders and its lowest collider.
        internal bool m_hasShape;
        internal Vector2 m_shapeMin, m_shapeMax;
        internal Collider2D m_lowest;
        // Interpolation (bodies with interpolation set): the transform shows from..to between steps, see Physics2D.
        internal Vector3 m_interpFrom, m_interpTo, m_interpShown;
        internal bool m_interpShowing;

        public Vector2 position
        {
            get
            {
                Vector3 p = transform.position;
                if (m_interpShowing && p == m_interpShown) p = m_interpTo;   // interpolated: the physics pose
                return new Vector2(p.x, p.y);
            }
            set
            {
                transform.position = new Vector3(value.x, value.y, transform.position.z);
                m_lastPosition = value;   // a teleport is not movement
            }
        }
        // Degrees about z.
        public float rotation
        {
            get => transform.rotation.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }
        public Vector2 velocity { get => m_velocity; set => m_velocity = value; }
        public float angularVelocity { get => m_angularVelocity; set => m_angularVelocity = value; }
        public float mass { get => m_Mass; set => m_Mass = value > 0f ? value : 0.0001f; }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        // Kept only: contacts do not turn bodies.
        public Vector2 centerOfMass { get => m_CenterOfMass; set => m_CenterOfMass = value; }
        public bool isKinematic
        {
            get => m_IsKinematic;
            set
            {
                if (m_IsKinematic == value) return;
                m_IsKinematic = value;
                m_tracked = false;
                m_force = Vector2.zero;
            }
        }
        public CollisionDetectionMode2D collisionDetectionMode { get => m_CollisionDetection; set => m_CollisionDetection = value; }
        public RigidbodyInterpolation2D interpolation { get => m_Interpolate; set => m_Interpolate = value; }

        // Force: F/mass*step is added to the velocity at the next step. Impulse: F/mass at once. Kinematic bodies ignore forces.
        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_IsKinematic) return;
            if (mode == ForceMode2D.Impulse) m_velocity += force / m_Mass;
            else m_force += force;
        }

        // The body gets there at the next step (world coordinates).
        public void MovePosition(Vector2 position)
        {
            m_movePosition = position;
            m_hasMove = true;
        }
    }

    // Adds force (world) to the dynamic Rigidbody2D on the same object at every step while enabled.
    public sealed class ConstantForce2D : Behaviour
    {
        [SerializeField] Vector2 m_Force;

        public Vector2 force { get => m_Force; set => m_Force = value; }
    }
}
