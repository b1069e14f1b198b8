// Stand-in for UnityEngine.Random (the Unity engine's shared random generator): a xorshift generator,
// seeded from the clock at start and re-seeded by InitState.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static uint s_State = (uint)Environment.TickCount | 1u;

        public static void InitState(int seed)
        {
            s_State = (uint)seed;
            if (s_State == 0) s_State = 0x9E3779B9u;
        }

        private static uint Next()
        {
            uint x = s_State;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            s_State = x;
            return x;
        }

        // In [0, 1], both ends included.
        public static float value { get { return Next() / (float)uint.MaxValue; } }

        // Float range: both ends included.
        public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }

        // Integer range: the maximum is excluded; an empty range returns min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = value * 2.0 * Math.PI;
                float radius = (float)Math.Sqrt(value);
                return new Vector2((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius);
            }
        }
    }
}
