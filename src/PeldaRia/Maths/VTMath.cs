namespace PeldaRia.Maths
{
    /// <summary>
    /// Scalar helpers. Lerp and InverseLerp do not clamp, so values outside the given range are
    /// extrapolated; Clamp and InBounds are also usable as extension methods.
    /// </summary>
    public static class VTMath
    {
        public static int Clamp(this int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }

        public static double Clamp(this double value, double min, double max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            if (value < 0f)
            {
                return 0f;
            }

            return value > 1f ? 1f : value;
        }

        public static double Clamp01(double value)
        {
            if (value < 0.0)
            {
                return 0.0;
            }

            return value > 1.0 ? 1.0 : value;
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        public static bool InBounds(this int value, int min, int max)
        {
            return value >= min && value <= max;
        }

        public static bool InBounds(this double value, double min, double max)
        {
            return value >= min && value <= max;
        }

        public static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Value at x on the line through (x0, y0) and (x1, y1); x0 == x1 gives y0.
        /// </summary>
        public static float Lerp(float x0, float y0, float x1, float y1, float x)
        {
            return (float)Lerp(y0, y1, InverseLerp((double)x0, x1, x));
        }

        public static double Lerp(double x0, double y0, double x1, double y1, double x)
        {
            return Lerp(y0, y1, InverseLerp(x0, x1, x));
        }

        /// <summary>
        /// Where value lies between a (0) and b (1); a == b gives 0.
        /// </summary>
        public static float InverseLerp(float a, float b, float value)
        {
            return (float)InverseLerp((double)a, b, value);
        }

        public static double InverseLerp(double a, double b, double value)
        {
            double range = b - a;
            if (range == 0.0)
            {
                return 0.0;
            }

            return (value - a) / range;
        }

        /// <summary>
        /// Eases from y0 at x0 to y1 at x1 along 3t² − 2t³; outside [x0, x1] the end values hold.
        /// </summary>
        public static float SmoothStep(float x0, float y0, float x1, float y1, float x)
        {
            double t = Clamp01(InverseLerp((double)x0, x1, x));
            return (float)Lerp(y0, y1, t * t * (3.0 - 2.0 * t));
        }
    }
}
