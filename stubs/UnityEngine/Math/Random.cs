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
    }
}
