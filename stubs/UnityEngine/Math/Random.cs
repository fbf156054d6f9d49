// Stand-in for the Unity engine's Random: a System.Random with a fixed seed.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Random = new System.Random(0);

        // Uniform in [0, 1], both ends included.
        public static float value => (float)(s_Random.Next(0, 16777217) / 16777216.0);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
                return minInclusive;
            return s_Random.Next(minInclusive, maxExclusive);
        }
    }
}
