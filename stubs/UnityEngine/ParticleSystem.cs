// Stand-in for UnityEngine's ParticleSystem (the Unity engine is not here): no particles, only the playing state and
// the module values set. Module structs are handles: setting a property on a copy reaches the system, as in Unity.
// Timing is computed from Time.time: a played system stops by itself after main.duration unless main.loop.
using System;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode m_Mode;
            [SerializeField] private float m_ConstantMin;
            [SerializeField] private float m_ConstantMax;

            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = 0f; m_ConstantMax = constant; }
            public MinMaxCurve(float min, float max) { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; }

            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }
            public float duration { get { return m_ps.m_Duration; } set { m_ps.m_Duration = value; } }
            public bool loop { get { return m_ps.m_Loop; } set { m_ps.m_Loop = value; } }
            public bool playOnAwake { get { return m_ps.playOnAwake; } set { m_ps.playOnAwake = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get { return m_ps.m_EmissionEnabled; } set { m_ps.m_EmissionEnabled = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem m_ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get { return m_ps.m_VelocityEnabled; } set { m_ps.m_VelocityEnabled = value; } }
            public MinMaxCurve x { get { return m_ps.m_VelocityX; } set { m_ps.m_VelocityX = value; } }
            public MinMaxCurve y { get { return m_ps.m_VelocityY; } set { m_ps.m_VelocityY = value; } }
            public MinMaxCurve z { get { return m_ps.m_VelocityZ; } set { m_ps.m_VelocityZ = value; } }
        }

        // Whether the system plays from its creation (Unity's main.playOnAwake).
        [SerializeField] private bool playOnAwake = true;
        [SerializeField] private float m_Duration = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_EmissionEnabled = true;
        [SerializeField] private bool m_VelocityEnabled;
        [SerializeField] private MinMaxCurve m_VelocityX;
        [SerializeField] private MinMaxCurve m_VelocityY;
        [SerializeField] private MinMaxCurve m_VelocityZ;

        enum State { Created, Played, Stopped }
        [NonSerialized] private State m_state = State.Created;
        [NonSerialized] private float m_startTime = Time.time;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public bool isPlaying
        {
            get
            {
                if (m_state == State.Stopped || (m_state == State.Created && !playOnAwake)) return false;
                return m_Loop || Time.time - m_startTime < m_Duration;
            }
        }
        public bool isStopped => !isPlaying;

        public void Play() { Play(true); }
        /// <summary>
        /// Plays only this system: withChildren is ignored, where Unity's Play(true) also plays the
        /// child particle systems.
        /// </summary>
        public void Play(bool withChildren)
        {
            if (isPlaying) return;
            m_state = State.Played;
            m_startTime = Time.time;
        }
        public void Stop() { Stop(true); }
        /// <summary>
        /// Stops only this system and ignores withChildren, where Unity's Stop(true) also stops the
        /// child particle systems.
        /// </summary>
        public void Stop(bool withChildren) { m_state = State.Stopped; }
        public void Clear() { Clear(true); }
        /// <summary>
        /// Does nothing in this stub, which holds no particles, where Unity removes all particles
        /// of the system and, with withChildren, of its child systems.
        /// </summary>
        public void Clear(bool withChildren) { }
    }
}
