// Stand-in for UnityEngine's Gradient, GradientColorKey and GradientAlphaKey (the Unity engine is not here):
// colour and alpha keys interpolated linearly, clamped at the ends; no keys gives white.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Stands in for Unity's gradient types: colour and alpha keys are kept sorted by time and
    /// blended linearly, giving white and full alpha where there are no keys.
    /// </summary>
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys =
            { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys =
            { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        // Keys are kept sorted by time; the getters return copies.
        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])(m_ColorKeys ?? new GradientColorKey[0]).Clone(); }
            set
            {
                m_ColorKeys = (GradientColorKey[])(value ?? new GradientColorKey[0]).Clone();
                Array.Sort(Array.ConvertAll(m_ColorKeys, k => k.time), m_ColorKeys);
            }
        }
        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])(m_AlphaKeys ?? new GradientAlphaKey[0]).Clone(); }
            set
            {
                m_AlphaKeys = (GradientAlphaKey[])(value ?? new GradientAlphaKey[0]).Clone();
                Array.Sort(Array.ConvertAll(m_AlphaKeys, k => k.time), m_AlphaKeys);
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            GradientColorKey[] ck = m_ColorKeys;
            if (ck != null && ck.Length > 0)
            {
                int i = Segment(ck.Length, k => ck[k].time, time, out float t);
                c = Color.LerpUnclamped(ck[Math.Max(i - 1, 0)].color, ck[i].color, t);
            }
            GradientAlphaKey[] ak = m_AlphaKeys;
            c.a = 1f;
            if (ak != null && ak.Length > 0)
            {
                int i = Segment(ak.Length, k => ak[k].time, time, out float t);
                c.a = Mathf.LerpUnclamped(ak[Math.Max(i - 1, 0)].alpha, ak[i].alpha, t);
            }
            return c;
        }

        // Finds key i such that the value lies between key i-1 and key i; t is the fraction between them.
        static int Segment(int count, Func<int, float> timeOf, float time, out float t)
        {
            t = 1f;
            if (time <= timeOf(0)) return 0;
            int i = 1;
            while (i < count && timeOf(i) < time) i++;
            if (i == count) return count - 1;
            float span = timeOf(i) - timeOf(i - 1);
            t = span > 0f ? (time - timeOf(i - 1)) / span : 1f;
            return i;
        }
    }
}
