// Stand-in for UnityEngine's AnimationCurve, Keyframe, WrapMode and WeightedMode (engine maths), written from the game's callers and Unity's documented behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }

    public enum WeightedMode
    {
        None = 0,
        In = 1,
        Out = 2,
        Both = 3,
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
        public float inWeight;
        public float outWeight;
        public WeightedMode weightedMode;

        const float kDefaultWeight = 1f / 3f;

        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
            : this(time, value, inTangent, outTangent, kDefaultWeight, kDefaultWeight) { weightedMode = WeightedMode.None; }
        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
            this.inWeight = inWeight;
            this.outWeight = outWeight;
            weightedMode = WeightedMode.Both;
        }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        [SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();
        /// <summary>
        /// In this stub the wrap modes can come only from serialized data. It has no preWrapMode or
        /// postWrapMode properties, which Unity's curve offers for setting them in code, so curves
        /// built in code keep ClampForever.
        /// </summary>
        [SerializeField] WrapMode m_PreInfinity = WrapMode.ClampForever;
        [SerializeField] WrapMode m_PostInfinity = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Curve.ToArray();
            set
            {
                m_Curve = new List<Keyframe>(value ?? new Keyframe[0]);
                SortKeys();
            }
        }
        void SortKeys()
        {
            // stable sort by time
            var indexed = new List<KeyValuePair<int, Keyframe>>();
            for (int i = 0; i < m_Curve.Count; i++) indexed.Add(new KeyValuePair<int, Keyframe>(i, m_Curve[i]));
            indexed.Sort((a, b) => { int c = a.Value.time.CompareTo(b.Value.time); return c != 0 ? c : a.Key.CompareTo(b.Key); });
            m_Curve.Clear();
            foreach (var kv in indexed) m_Curve.Add(kv.Value);
        }

        public float Evaluate(float time)
        {
            int n = m_Curve.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Curve[0].value;
            float first = m_Curve[0].time, last = m_Curve[n - 1].time;
            if (time < first) time = Wrap(time, first, last, m_PreInfinity);
            else if (time > last) time = Wrap(time, first, last, m_PostInfinity);
            if (time <= first) return m_Curve[0].value;
            if (time >= last) return m_Curve[n - 1].value;

            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) >> 1;
                if (m_Curve[mid].time <= time) lo = mid; else hi = mid;
            }
            return EvaluateSegment(m_Curve[lo], m_Curve[hi], time);
        }

        static float Wrap(float time, float first, float last, WrapMode mode)
        {
            float range = last - first;
            if (range <= 0f) return first;
            switch (mode)
            {
                case WrapMode.Loop: return first + Mathf.Repeat(time - first, range);
                case WrapMode.PingPong: return first + Mathf.PingPong(time - first, range);
                default: return Mathf.Clamp(time, first, last);
            }
        }

        static float EvaluateSegment(Keyframe lhs, Keyframe rhs, float time)
        {
            float dx = rhs.time - lhs.time;
            if (float.IsInfinity(lhs.outTangent) || float.IsInfinity(rhs.inTangent)) return lhs.value;
            bool outW = (lhs.weightedMode & WeightedMode.Out) != 0, inW = (rhs.weightedMode & WeightedMode.In) != 0;
            if (outW || inW) return BezierInterpolate(lhs, rhs, time, outW ? lhs.outWeight : 1f / 3f, inW ? rhs.inWeight : 1f / 3f);
            float t, m1, m2;
            if (dx != 0.0F)
            {
                t = (time - lhs.time) / dx;
                m1 = lhs.outTangent * dx;
                m2 = rhs.inTangent * dx;
            }
            else { t = 0.0F; m1 = 0; m2 = 0; }
            float t2 = t * t, t3 = t2 * t;
            float a = 2.0F * t3 - 3.0F * t2 + 1.0F;
            float b = t3 - 2.0F * t2 + t;
            float c = t3 - t2;
            float d = -2.0F * t3 + 3.0F * t2;
            return a * lhs.value + b * m1 + c * m2 + d * rhs.value;
        }

        // Weighted keys: cubic Bezier whose control points sit at the tangent weights (fractions of the segment width).
        static float BezierInterpolate(Keyframe lhs, Keyframe rhs, float time, float wOut, float wIn)
        {
            double dx = rhs.time - lhs.time;
            if (dx <= 0) return lhs.value;
            double x0 = 0, x1 = wOut, x2 = 1 - wIn, x3 = 1;
            double y0 = lhs.value, y1 = lhs.value + wOut * dx * lhs.outTangent, y2 = rhs.value - wIn * dx * rhs.inTangent, y3 = rhs.value;
            double target = (time - lhs.time) / dx;
            double lo = 0, hi = 1, s = target;
            for (int i = 0; i < 60; i++)
            {
                s = (lo + hi) * 0.5;
                double u = 1 - s;
                double x = u * u * u * x0 + 3 * u * u * s * x1 + 3 * u * s * s * x2 + s * s * s * x3;
                if (x < target) lo = s; else hi = s;
            }
            double v = 1 - s;
            return (float)(v * v * v * y0 + 3 * v * v * s * y1 + 3 * v * s * s * y2 + s * s * s * y3);
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0.0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0.0f));
        }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (m_PreInfinity != other.m_PreInfinity || m_PostInfinity != other.m_PostInfinity || m_Curve.Count != other.m_Curve.Count) return false;
            for (int i = 0; i < m_Curve.Count; i++) if (!m_Curve[i].Equals(other.m_Curve[i])) return false;
            return true;
        }
        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public override int GetHashCode() => m_Curve.Count.GetHashCode();
    }
}
