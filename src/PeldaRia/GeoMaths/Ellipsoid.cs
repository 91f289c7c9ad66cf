/*
 * Value type for a reference ellipsoid given by semi-major axis a and semi-minor axis b, from
 * which it derives the standard radii of curvature, eccentricities and flattening. Latitude inputs
 * are in radians and results are in the units of a and b. Sphere calls GetAverageRadiusOfCurvature
 * to choose a local sphere radius.
 */
using System;
using PeldaRia.Maths;

namespace PeldaRia.GeoMaths
{
    public struct Ellipsoid
    {
        public const double WGS84_A = 6378137.0;
        public const double WGS84_B = 6356752.314245;
        private const double THREE_DIV_TWO = 1.5;

        public double a;
        public double b;

        public Ellipsoid(double a, double b)
        {
            this.a = a;
            this.b = b;
        }

        /// <summary>
        /// N = a² / √(a²cos²φ + b²sin²φ); for WGS84 this is a at the equator and a²/b at the poles.
        /// </summary>
        public double GetVerticalRadiusOfCurvature(double latRad)
        {
            double sin = Math.Sin(latRad);
            double cos = Math.Cos(latRad);

            double ac = a * cos;
            double bs = b * sin;

            double num = ac * ac;
            double den = bs * bs;

            return (a * a) / Math.Sqrt(num + den);
        }

        /// <summary>
        /// M = (ab)² / (a²cos²φ + b²sin²φ)^1.5; at the equator this reduces to b²/a, about 6335439
        /// m for WGS84.
        /// </summary>
        public double GetMeridianRadiusOfCurvature(double latRad)
        {
            double sin = Math.Sin(latRad);
            double cos = Math.Cos(latRad);

            double ac = a * cos;
            double bs = b * sin;
            double num = ac * ac;
            double den = bs * bs;

            double axb = a * b;
            double up = axb * axb;

            double m = up / (Math.Pow(num + den, THREE_DIV_TWO));
            return m;
        }

        /// <summary>
        /// a²b / (a²cos²φ + b²sin²φ) equals √(M·N); at the equator it gives b, and at the poles
        /// a²/b.
        /// </summary>
        public double GetAverageRadiusOfCurvature(double latRad)
        {
            double sin = Math.Sin(latRad);
            double cos = Math.Cos(latRad);

            double ac = a * cos;
            double bs = b * sin;

            double num = ac * ac;
            double den = bs * bs;

            double r = a * a * b / (num + den);
            return r;
        }

        public double GetFirstEccentricity()
        {
            return Math.Sqrt(GetFirstEccentricitySqr());
        }

        public double GetSecondEccentricity()
        {
            return Math.Sqrt(GetSecondEccentricitySqr());
        }

        public double GetFirstEccentricitySqr()
        {
            // e² = 1 − b²/a², which is 0 for a sphere.
            return 1.0 - ((b * b) / (a * a));
        }

        public double GetSecondEccentricitySqr()
        {
            return ((a * a) / (b * b)) - 1.0;
        }

        public double GetFlattening()
        {
            return (a - b) / a;
        }

        public double GetInverseFlattening()
        {
            return a / (a - b);
        }

        /// <summary>
        /// Returns a new struct on every access, so changing a field of one result does not affect
        /// later ones.
        /// </summary>
        public static Ellipsoid WGS84 { get { return new Ellipsoid(WGS84_A, WGS84_B); } }
    }
}
