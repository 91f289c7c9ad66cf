using System;
using System.Collections.Generic;
using Mapbox.Utils;
using PeldaRia.GeoMaths;
using PeldaRia.Maths;

namespace PeldaRia.Trajectories
{
    /// <summary>
    /// Route geometry over distance: geographic points, each with its distance from the start in
    /// metres, sorted by distance. Values between points are interpolated linearly; before the
    /// start and past the end the end points hold.
    /// </summary>
    public class Trajectory
    {
        private const double DegToRad = Math.PI / 180.0;

        private readonly List<GeoPoint> points = new List<GeoPoint>();
        private readonly List<double> distances = new List<double>();

        /// <summary>
        /// Elevation gained (rises only) from the first point up to each point, in metres.
        /// </summary>
        private readonly List<double> climbs = new List<double>();

        /// <summary>
        /// Distance of the last point; 0 when nothing is loaded.
        /// </summary>
        public double Length => distances.Count > 0 ? distances[distances.Count - 1] : 0.0;

        /// <summary>
        /// Replaces the geometry; points[i] lies at distances[i] metres from the start.
        /// </summary>
        public void Load(List<GeoPoint> points, List<double> distances)
        {
            if (points.Count != distances.Count)
            {
                throw new ArgumentException($"{points.Count} points but {distances.Count} distances");
            }

            this.points.Clear();
            this.distances.Clear();
            climbs.Clear();

            this.points.AddRange(points);
            this.distances.AddRange(distances);

            double climb = 0.0;
            for (int i = 0; i < points.Count; i++)
            {
                if (i > 0)
                {
                    climb += Math.Max(0.0, points[i].ele - points[i - 1].ele);
                }

                climbs.Add(climb);
            }
        }

        /// <summary>
        /// Latitude in x and longitude in y, in degrees; NaN when nothing is loaded. Longitude is
        /// interpolated the short way across the 180° meridian.
        /// </summary>
        public Vector2d GetLatLon(double distance)
        {
            if (points.Count == 0)
            {
                return new Vector2d(double.NaN, double.NaN);
            }

            int next = NextPointIndex(distance);
            if (next == 0)
            {
                return points[0].latLon;
            }

            if (next == points.Count)
            {
                return points[points.Count - 1].latLon;
            }

            GeoPoint p0 = points[next - 1];
            GeoPoint p1 = points[next];
            double t = VTMath.InverseLerp(distances[next - 1], distances[next], distance);
            double lat = VTMath.Lerp(p0.lat, p1.lat, t);
            double lon = Sphere.GetLongitude(p0.lon + Sphere.GetDeltaLongitude(p0.lon, p1.lon) * t);
            return new Vector2d(lat, lon);
        }

        /// <summary>
        /// Elevation in metres; NaN when nothing is loaded.
        /// </summary>
        public double GetElevation(double distance)
        {
            if (points.Count == 0)
            {
                return double.NaN;
            }

            int next = NextPointIndex(distance);
            if (next == 0)
            {
                return points[0].ele;
            }

            if (next == points.Count)
            {
                return points[points.Count - 1].ele;
            }

            double t = VTMath.InverseLerp(distances[next - 1], distances[next], distance);
            return VTMath.Lerp(points[next - 1].ele, points[next].ele, t);
        }

        /// <summary>
        /// Slope of the segment ahead of the distance as rise over run, e.g. 0.05 for a 5 m rise
        /// over 100 m. Before the start the first segment counts; at and past the end the ground
        /// is flat (0).
        /// </summary>
        public double GetSlope(double distance)
        {
            if (points.Count < 2)
            {
                return 0.0;
            }

            int next = NextPointIndex(distance);
            if (next == points.Count)
            {
                return 0.0;
            }

            int segment = Math.Max(next - 1, 0);
            double run = distances[segment + 1] - distances[segment];
            if (run <= 0.0)
            {
                return 0.0;
            }

            return (points[segment + 1].ele - points[segment].ele) / run;
        }

        /// <summary>
        /// Elevation gained (rises only) over the whole route, in metres.
        /// </summary>
        public double Climb => GetClimb(Length);

        /// <summary>
        /// Elevation gained (rises only) from the start up to the distance, in metres.
        /// </summary>
        public double GetClimb(double distance)
        {
            if (points.Count == 0)
            {
                return 0.0;
            }

            int next = NextPointIndex(distance);
            if (next == 0)
            {
                return 0.0;
            }

            if (next == points.Count)
            {
                return climbs[climbs.Count - 1];
            }

            double rise = GetElevation(distance) - points[next - 1].ele;
            return climbs[next - 1] + Math.Max(0.0, rise);
        }

        /// <summary>
        /// Elevation gained from distance0 to distance1; negative when distance1 lies behind
        /// distance0.
        /// </summary>
        public double GetClimbBetween(double distance0, double distance1)
        {
            return GetClimb(distance1) - GetClimb(distance0);
        }

        /// <summary>
        /// Distance along the route of the route point closest to the given position (degrees),
        /// with distanceFromRoute its distance to the route in metres, measured on a local flat
        /// approximation around the position. NaN (both) when nothing is loaded.
        /// </summary>
        public double FindClosestPoint(double lat, double lon, out double distanceFromRoute)
        {
            distanceFromRoute = double.NaN;
            if (points.Count == 0)
            {
                return double.NaN;
            }

            double latRad = lat * DegToRad;
            var sphere = new Sphere(GeoMath.Ellipsoid, latRad);
            double radiusInLat = sphere.GetRadiusInLat(latRad);

            // Route points in metres east (x) and north (y) of the given position, which is the
            // origin.
            double ax = radiusInLat * Sphere.GetDeltaLongitude(lon, points[0].lon) * DegToRad;
            double ay = sphere.R * (points[0].lat - lat) * DegToRad;

            double bestDistance = distances[0];
            double bestOffset = Math.Sqrt(ax * ax + ay * ay);

            for (int i = 1; i < points.Count; i++)
            {
                double bx = radiusInLat * Sphere.GetDeltaLongitude(lon, points[i].lon) * DegToRad;
                double by = sphere.R * (points[i].lat - lat) * DegToRad;

                double dx = bx - ax;
                double dy = by - ay;
                double lengthSqr = dx * dx + dy * dy;
                double t = lengthSqr > 0.0 ? VTMath.Clamp01(-(ax * dx + ay * dy) / lengthSqr) : 0.0;

                double px = ax + dx * t;
                double py = ay + dy * t;
                double offset = Math.Sqrt(px * px + py * py);
                if (offset < bestOffset)
                {
                    bestOffset = offset;
                    bestDistance = VTMath.Lerp(distances[i - 1], distances[i], t);
                }

                ax = bx;
                ay = by;
            }

            distanceFromRoute = bestOffset;
            return bestDistance;
        }

        /// <summary>
        /// Index of the first point lying beyond the distance: 0 before the start, the point
        /// count at or past the end.
        /// </summary>
        private int NextPointIndex(double distance)
        {
            int low = 0;
            int high = distances.Count;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (distances[mid] > distance)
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
    }
}
