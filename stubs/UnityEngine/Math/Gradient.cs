// Stand-in for UnityEngine's Gradient, GradientColorKey, GradientAlphaKey and GradientMode (engine maths), written from the game's callers and Unity's documented behaviour.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
        PerceptualBlend = 2,
    }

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
    public class Gradient : IEquatable<Gradient>
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        [SerializeField] GradientMode m_Mode = GradientMode.Blend;

        public Gradient() { }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => m_ColorKeys = SortColor(value);
        }
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => m_AlphaKeys = SortAlpha(value);
        }
        public GradientMode mode { get => m_Mode; set => m_Mode = value; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortColor(colorKeys);
            m_AlphaKeys = SortAlpha(alphaKeys);
        }

        static GradientColorKey[] SortColor(GradientColorKey[] keys)
        {
            var k = keys == null ? new GradientColorKey[0] : (GradientColorKey[])keys.Clone();
            var idx = new int[k.Length]; var times = new float[k.Length];
            for (int i = 0; i < k.Length; i++) { idx[i] = i; times[i] = k[i].time; }
            Array.Sort(idx, (a, b) => { int c = times[a].CompareTo(times[b]); return c != 0 ? c : a.CompareTo(b); });
            var r = new GradientColorKey[k.Length];
            for (int i = 0; i < k.Length; i++) r[i] = k[idx[i]];
            return r;
        }
        static GradientAlphaKey[] SortAlpha(GradientAlphaKey[] keys)
        {
            var k = keys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])keys.Clone();
            var idx = new int[k.Length]; var times = new float[k.Length];
            for (int i = 0; i < k.Length; i++) { idx[i] = i; times[i] = k[i].time; }
            Array.Sort(idx, (a, b) => { int c = times[a].CompareTo(times[b]); return c != 0 ? c : a.CompareTo(b); });
            var r = new GradientAlphaKey[k.Length];
            for (int i = 0; i < k.Length; i++) r[i] = k[idx[i]];
            return r;
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = EvalColor(time);
            c.a = EvalAlpha(time);
            return c;
        }

        Color EvalColor(float t)
        {
            var k = m_ColorKeys;
            if (k.Length == 0) return Color.white;
            if (t <= k[0].time) return k[0].color;
            if (t >= k[k.Length - 1].time) return k[k.Length - 1].color;
            for (int i = 0; i < k.Length - 1; i++)
            {
                if (t >= k[i].time && t <= k[i + 1].time)
                {
                    if (m_Mode == GradientMode.Fixed) return t == k[i].time ? k[i].color : k[i + 1].color;
                    float span = k[i + 1].time - k[i].time;
                    float f = span > 0 ? (t - k[i].time) / span : 0f;
                    // PerceptualBlend takes this same straight RGB lerp, so it behaves like Blend
                    // in this stub; Unity blends that mode in a perceptual colour space, so
                    // midpoints between keys differ.
                    return Color.LerpUnclamped(k[i].color, k[i + 1].color, f);
                }
            }
            return k[k.Length - 1].color;
        }

        float EvalAlpha(float t)
        {
            var k = m_AlphaKeys;
            if (k.Length == 0) return 1f;
            if (t <= k[0].time) return k[0].alpha;
            if (t >= k[k.Length - 1].time) return k[k.Length - 1].alpha;
            for (int i = 0; i < k.Length - 1; i++)
            {
                if (t >= k[i].time && t <= k[i + 1].time)
                {
                    if (m_Mode == GradientMode.Fixed) return t == k[i].time ? k[i].alpha : k[i + 1].alpha;
                    float span = k[i + 1].time - k[i].time;
                    float f = span > 0 ? (t - k[i].time) / span : 0f;
                    return k[i].alpha + (k[i + 1].alpha - k[i].alpha) * f;
                }
            }
            return k[k.Length - 1].alpha;
        }

        public bool Equals(Gradient other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (m_Mode != other.m_Mode || m_ColorKeys.Length != other.m_ColorKeys.Length || m_AlphaKeys.Length != other.m_AlphaKeys.Length) return false;
            for (int i = 0; i < m_ColorKeys.Length; i++)
                if (!m_ColorKeys[i].color.Equals(other.m_ColorKeys[i].color) || m_ColorKeys[i].time != other.m_ColorKeys[i].time) return false;
            for (int i = 0; i < m_AlphaKeys.Length; i++)
                if (m_AlphaKeys[i].alpha != other.m_AlphaKeys[i].alpha || m_AlphaKeys[i].time != other.m_AlphaKeys[i].time) return false;
            return true;
        }
        public override bool Equals(object o) => o is Gradient g && Equals(g);
        public override int GetHashCode() => m_Mode.GetHashCode();
    }
}
