// Stand-in for UnityEngine's AnimationCurve and Keyframe (the Unity engine is not here): the curve is piecewise
// linear between its keys (tangents are kept but not used), clamped at the ends; an empty curve evaluates to 0.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        List<Keyframe> Curve => m_Curve ?? (m_Curve = new List<Keyframe>());

        // Keys sorted by time (a copy, as Unity).
        public Keyframe[] keys
        {
            get { return Curve.ToArray(); }
            set
            {
                Keyframe[] sorted = (Keyframe[])(value ?? new Keyframe[0]).Clone();
                float[] times = Array.ConvertAll(sorted, k => k.time);
                Array.Sort(times, sorted);
                m_Curve = new List<Keyframe>(sorted);
            }
        }
        public int length => Curve.Count;
        public Keyframe this[int index] => Curve[index];

        // Returns the index of the new key, or -1 when a key already has this time.
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            List<Keyframe> c = Curve;
            int i = 0;
            while (i < c.Count && c[i].time < key.time) i++;
            if (i < c.Count && c[i].time == key.time) return -1;
            c.Insert(i, key);
            return i;
        }
        public void RemoveKey(int index) { Curve.RemoveAt(index); }
        public void ClearKeys() { Curve.Clear(); }

        /// <summary>
        /// The result is a straight line between the two neighbouring keys; Unity instead
        /// interpolates with the keys' tangents. For example, with keys (0, 0) and (2, 10),
        /// Evaluate(0.5) gives 0 + 10 * (0.5 / 2) = 2.5. Two keys with the same time can come from
        /// the keys setter, and then span is 0 and the later key's value is returned.
        /// </summary>
        public float Evaluate(float time)
        {
            List<Keyframe> c = Curve;
            if (c.Count == 0) return 0f;
            if (time <= c[0].time) return c[0].value;
            int last = c.Count - 1;
            if (time >= c[last].time) return c[last].value;
            int i = 1;
            while (c[i].time < time) i++;
            Keyframe a = c[i - 1], b = c[i];
            float span = b.time - a.time;
            if (span <= 0f) return b.value;
            return a.value + (b.value - a.value) * ((time - a.time) / span);
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
        // Keys with flat tangents as Unity; evaluated linearly by this stand-in.
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
    }
}
