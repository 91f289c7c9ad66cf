// Stand-in for the Unity engine's Random: uniform random numbers from one shared System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        public static float value
        {
            get
            {
                lock (rng)
                {
                    return (float)rng.NextDouble();
                }
            }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            // System.Random.NextDouble never returns 1, so this never returns maxInclusive, while
            // Unity's Random.value can be 1.
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            lock (rng)
            {
                return rng.Next(minInclusive, maxExclusive);
            }
        }
    }
}
