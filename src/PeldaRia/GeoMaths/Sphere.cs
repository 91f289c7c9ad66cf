/*
 * Spherical Earth model with a single radius, used for distances and small offsets in radians. The
 * R setter keeps the radius and its reciprocal in step. The latitude/longitude overloads convert
 * through Transformation to unit or scaled Cartesian vectors and pass them to the vector
 * overloads. Static helpers normalise longitudes in degrees and range-check latitude and
 * longitude.
 */
using System;
using PeldaRia.Maths;

namespace PeldaRia.GeoMaths
{
    public class Sphere
    {
        public static double AverageRadiusOfCurvatureWGS84 = 6381453.683;

        private double r;
        /// <summary>
        /// Cached 1/r so north offsets multiply instead of divide; it stays correct only because
        /// every write goes through R.
        /// </summary>
        private double inv_r;
        
        public Sphere(Ellipsoid ellipsoid, double latRad)
        {
            // Uses the ellipsoid's mean radius at that latitude as this sphere's radius.
            this.R = ellipsoid.GetAverageRadiusOfCurvature(latRad);
        }

        public Sphere(double r)
        {
            this.R = r;
        }

        public double R
        {
            get
            {
                return this.r;
            }

            set
            {
                this.r = value;
                this.inv_r = 1.0 / value;
            }
        }

        public double GetRadiusInLat(double latRad)
        {
            return this.r * Math.Cos(latRad);
        }

        public double GetOrthodrome(double latRad0, double lonRad0, double latRad1, double lonRad1)
        {
            double x0, y0, z0;
            Transformation.SphericalToNVector(latRad0, lonRad0, out x0, out y0, out z0);

            double x1, y1, z1;
            Transformation.SphericalToNVector(latRad1, lonRad1, out x1, out y1, out z1);

            return GetOrthodrome(x0, y0, z0, x1, y1, z1);
        }

        public double GetOrthodrome(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            // The dot product of two unit vectors is the cosine of the central angle, and the
            // clamp stops rounding just past ±1 from making Acos return NaN. For example, (0, 0)
            // and (0, π/2) give dot 0 and distance r·π/2.
            double delta = x0 * x1 + y0 * y1 + z0 * z1;
            delta = VTMath.Clamp(delta, -1.0, 1.0);
            return r * Math.Acos(delta);
        }

        public double GetNearestDistance(double latRad0, double lonRad0, double latRad1, double lonRad1)
        {
            double x0, y0, z0;
            Transformation.SphericalToCartesian(latRad0, lonRad0, r, out x0, out y0, out z0);

            double x1, y1, z1;
            Transformation.SphericalToCartesian(latRad1, lonRad1, r, out x1, out y1, out z1);

            return GetNearestDistance(x0, y0, z0, x1, y1, z1);
        }

        /// <summary>
        /// Straight chord through the sphere, shorter than the arc; the same two points give r·√2.
        /// </summary>
        public double GetNearestDistance(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            double dx = x1 - x0;
            double dy = y1 - y0;
            double dz = z1 - z0;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Flat local approximation: north distance is a meridian arc and east distance is an arc
        /// of the latitude circle of radius r·cos φ. For r = 6371000, 1000 m north adds about
        /// 0.000157 rad; near the poles the longitude step grows without bound.
        /// </summary>
        public void TranslateCoord(double latRad0, double lonRad0, double distNorth, double distEast, out double latRad1, out double lonRad1)
        {
            double deltaLatRad = inv_r * distNorth;
            double deltaLonRad = distEast / GetRadiusInLat(latRad0);
            latRad1 = latRad0 + deltaLatRad;
            lonRad1 = lonRad0 + deltaLonRad;
        }

        public float GetOrthodrome(double deltaLatRad)
        {
            // Arc length along a meridian for a latitude difference, narrowed to float.
            return (float)(r * deltaLatRad);
        }

        public float GetOrthodrome(double deltaLonRad, double latRad)
        {
            return (float)(r * Math.Cos(latRad) * deltaLonRad);
        }

        public double GetDeltaLatitude(float dN)
        {
            return inv_r * dN;
        }

        public double GetDeltaLongitude(float dE, double latRad)
        {
            return dE / GetRadiusInLat(latRad);
        }

        public static double GetLongitude(double angleDeg)
        {
            // C# % keeps the sign, so −370 becomes −10. Results fall in [−180, 180): 540 becomes
            // 180 and then −180, and −190 becomes 170.
            if (Math.Abs(angleDeg) >= 360)
                angleDeg %= 360;

            if (angleDeg >= 180)
                return angleDeg - 360;

            if (angleDeg < -180)
                return angleDeg + 360;

            return angleDeg;
        }

        public static double GetDeltaLongitude(double lonDeg0, double lonDeg1)
        {
            // Gives the shortest signed difference for inputs within ±180; for example, 170 to
            // −170 is −340, returned as 20.
            double delta = lonDeg1 - lonDeg0;

            if (delta < -180)
                return 360 + delta;

            if (delta > 180)
                return -360 + delta;

            return delta;
        }

        /// <summary>
        /// Both range checks include the boundary, so ±90 and ±180 pass.
        /// </summary>
        public static bool CheckLatitude(double latDeg)
        {
            return Math.Abs(latDeg) <= 90;
        }
        public static bool CheckLongitude(double lonDeg)
        {
            return Math.Abs(lonDeg) <= 180;
        }
    }
}
