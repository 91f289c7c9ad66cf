/*
 * Converts latitude and longitude in radians to Earth-centred Cartesian coordinates and back,
 * either scaled by a radius or as unit n-vectors. x points to latitude 0, longitude 0; y points to
 * longitude 90° east; z points to the north pole.
 */
using System;
using PeldaRia.Maths;

namespace PeldaRia.GeoMaths
{
    /// <summary>
    /// class for the fuction for convert coordinate
    /// </summary>
    public static class Transformation
    {
        public static void SphericalToCartesian(double latRad, double lonRad, double r, out double x, out double y, out double z)
        {
            double cosLat = Math.Cos(latRad);
            double sinLat = Math.Sin(latRad);
            double cosLon = Math.Cos(lonRad);
            double sinLon = Math.Sin(lonRad);

            x = r * cosLat * cosLon;
            y = r * cosLat * sinLon;
            z = r * sinLat;
        }

        public static void CartesianToSperical(double x, double y, double z, out double latRad, out double lonRad, out double r)
        {
            r = Math.Sqrt(x * x + y * y + z * z);
            // The clamp keeps rounding in z/r from pushing Asin outside its domain.
            double sinLat = VTMath.Clamp(z / r, -1.0, 1.0);
            latRad = Math.Asin(sinLat);
            // Atan2 returns longitude in (−π, π], including when x is negative.
            lonRad = Math.Atan2(y, x);
        }

        public static void SphericalToNVector(double latRad, double lonRad, out double x, out double y, out double z)
        {
            double cosLat = Math.Cos(latRad);
            double sinLat = Math.Sin(latRad);
            double cosLon = Math.Cos(lonRad);
            double sinLon = Math.Sin(lonRad);

            x = cosLat * cosLon;
            y = cosLat * sinLon;
            z = sinLat;
        }

        public static void NVectorToSpherical(double x, double y, double z, out double latRad, out double lonRad)
        {
            // Assumes a unit vector; the clamp only absorbs rounding and does not normalise.
            z = VTMath.Clamp(z, -1.0, 1.0);
            latRad = Math.Asin(z);
            lonRad = Math.Atan2(y, x);
        }
    }
}
