// Stand-in for UnityEngine's Random (engine maths): one seeded xorshift128 generator as in Unity, written from Unity's documented behaviour.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal uint s0;
            [SerializeField] internal uint s1;
            [SerializeField] internal uint s2;
            [SerializeField] internal uint s3;
        }

        static State s_State;

        static Random()
        {
            // Unity seeds from the clock at start-up; UNITY_RANDOM_SEED makes runs repeatable.
            string env = Environment.GetEnvironmentVariable("UNITY_RANDOM_SEED");
            int seed;
            if (string.IsNullOrEmpty(env) || !int.TryParse(env, out seed)) seed = Environment.TickCount ^ (int)DateTime.UtcNow.Ticks;
            InitState(seed);
        }

        public static void InitState(int seed)
        {
            uint s = (uint)seed;
            s_State.s0 = s;
            s_State.s1 = s_State.s0 * 1812433253U + 1;
            s_State.s2 = s_State.s1 * 1812433253U + 1;
            s_State.s3 = s_State.s2 * 1812433253U + 1;
        }

        public static State state
        {
            get => s_State;
            set => s_State = value;
        }

        static uint NextUInt()
        {
            uint t = s_State.s0 ^ (s_State.s0 << 11);
            s_State.s0 = s_State.s1;
            s_State.s1 = s_State.s2;
            s_State.s2 = s_State.s3;
            s_State.s3 = (s_State.s3 ^ (s_State.s3 >> 19)) ^ (t ^ (t >> 8));
            return s_State.s3;
        }

        // 0..1 inclusive of both ends, as Unity's Random.value.
        static float NextFloat() => (NextUInt() & 0x007FFFFF) * (1.0f / 8388607.0f);

        public static float value => NextFloat();

        // Float range: both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat();
            return minInclusive * t + (1.0F - t) * maxInclusive;
        }

        // Int range: max exclusive (or min exclusive when min > max).
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint dif = (uint)(maxExclusive - minInclusive);
                return (int)(NextUInt() % dif) + minInclusive;
            }
            if (minInclusive > maxExclusive)
            {
                uint dif = (uint)(minInclusive - maxExclusive);
                return minInclusive - (int)(NextUInt() % dif);
            }
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                float r = (float)Math.Pow(NextFloat(), 1.0 / 3.0);
                return dir * r;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(NextFloat());
                return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
            }
        }

        public static Quaternion rotationUniform
        {
            get
            {
                float u1 = NextFloat(), u2 = NextFloat() * 2f * Mathf.PI, u3 = NextFloat() * 2f * Mathf.PI;
                float a = (float)Math.Sqrt(1f - u1), b = (float)Math.Sqrt(u1);
                return Quaternion.Normalize(new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3)));
            }
        }
        public static Quaternion rotation => rotationUniform;

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax)
            => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
            => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color color = Color.HSVToRGB(h, s, v, true);
            color.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return color;
        }
    }
}
