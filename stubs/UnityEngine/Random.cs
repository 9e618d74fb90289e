// Part of the plain stand-in for the Unity engine: the engine's random numbers.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        /// <summary>
        /// 0 to 1, both inclusive.
        /// </summary>
        public static float value => (float)(generator.Next(0, (1 << 24) + 1) / (double)(1 << 24));

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            return minInclusive < maxExclusive ? generator.Next(minInclusive, maxExclusive)
                : minInclusive > maxExclusive ? generator.Next(maxExclusive + 1, minInclusive + 1) : minInclusive;
        }

        public static void InitState(int seed) => generator = new System.Random(seed);
    }
}
