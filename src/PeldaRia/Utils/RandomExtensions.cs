using System;

namespace PeldaRia.Utils
{
    public static class RandomExtensions
    {
        /// <summary>
        /// A number in [min, max).
        /// </summary>
        public static double NextDouble(this Random random, double min, double max)
        {
            return min + random.NextDouble() * (max - min);
        }
    }
}
