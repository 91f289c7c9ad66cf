using System.Collections.Generic;

namespace PeldaRia.Maths.Spline
{
    /// <summary>
    /// Piecewise-linear function through (x, y) points kept in ascending x order. Between points
    /// the value is interpolated linearly; before the first and after the last point the end
    /// values hold.
    /// </summary>
    public class LinearSpline
    {
        private readonly List<double> xs = new List<double>();
        private readonly List<double> ys = new List<double>();

        public int Count => xs.Count;

        public double FirstY => ys[0];

        public double LastY => ys[ys.Count - 1];

        /// <summary>
        /// Width of the x range, last x minus first x; 0 for fewer than two points.
        /// </summary>
        public double Interval => xs.Count > 1 ? xs[xs.Count - 1] - xs[0] : 0.0;

        /// <summary>
        /// Inserts the point at its place in x order, after any point with the same x.
        /// </summary>
        public void AddPoint(double x, double y)
        {
            int index = Index(x);
            xs.Insert(index, x);
            ys.Insert(index, y);
        }

        public double XAt(int index)
        {
            return xs[index];
        }

        public double YAt(int index)
        {
            return ys[index];
        }

        /// <summary>
        /// Index of the first point whose x is greater than the given x: 0 before the first point,
        /// Count at or after the last one.
        /// </summary>
        public int Index(double x)
        {
            int low = 0;
            int high = xs.Count;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (xs[mid] > x)
                {
                    high = mid;
                }
                else
                {
                    low = mid + 1;
                }
            }

            return low;
        }

        /// <summary>
        /// NaN for an empty spline and for a NaN x.
        /// </summary>
        public double Y(double x)
        {
            if (xs.Count == 0 || double.IsNaN(x))
            {
                return double.NaN;
            }

            int upper = Index(x);
            if (upper == 0)
            {
                return ys[0];
            }

            if (upper == xs.Count)
            {
                return ys[ys.Count - 1];
            }

            return VTMath.Lerp(xs[upper - 1], ys[upper - 1], xs[upper], ys[upper], x);
        }
    }
}
