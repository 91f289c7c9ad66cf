// Stand-in for Mapbox's Mathd: maths helpers on doubles.
namespace Mapbox.Utils
{
    public struct Mathd
    {
        public static double Clamp01(double value)
        {
            return System.Math.Clamp(value, 0d, 1d);
        }
    }
}
