// Stand-in for Mapbox's Mathd: maths helpers on doubles.
namespace Mapbox.Utils
{
    public struct Mathd
    {
        public static double Clamp01(double value)
        {
            if (value < 0d)
            {
                return 0d;
            }
            return value > 1d ? 1d : value;
        }
    }
}
