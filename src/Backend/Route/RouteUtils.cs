/*
 * Static helpers for route geometry and media. Altitude and slope are found by binary-searching
 * geometry points by distance, then interpolating between or measuring across the neighbouring
 * points; the geometry lists must be sorted by ascending Distance for this search to be valid.
 * Other helpers find minimum and maximum altitude, build a Trajectory from the points, choose a
 * video for a requested quality, build the ordered split list with a finish split, and map a
 * route's suitability to SportFlags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Route
{
    public static class RouteUtils
    {
        /// <summary>
        /// Compares points by Distance alone, which is the order the BinarySearch in
        /// IndexOfPointForDistance relies on.
        /// </summary>
        public class GeometryDistanceComparator : IComparer<RouteGeometryPointData>
        {
            public int Compare(RouteGeometryPointData x, RouteGeometryPointData y)
            {
                return x.Distance.CompareTo(y.Distance);
            }
        }

        private static readonly NLogger log = SydenorLogger.GetLogger();

        private static bool Debug => log.IsDebugEnabled;

        /// <summary>
        /// Reusable search probe; only its Distance is set, and it is shared by every call.
        /// </summary>
        private static RouteGeometryPointData routeGeometryPoint = new RouteGeometryPointData();

        public static readonly GeometryDistanceComparator DistanceComparator = new GeometryDistanceComparator();

        /// <summary>
        /// Before or at the first point this returns the first altitude, past the last point the
        /// last altitude, and otherwise a linear interpolation. For example, points at 100 m
        /// (altitude 10) and 200 m (altitude 30) give 20 at 150 m.
        /// </summary>
        public static double GetAltitude(List<RouteGeometryPointData> geometry, double distance)
        {
            var nextIdx = IndexOfPointForDistance(geometry, distance);

            if (nextIdx == 0)
            {
                return geometry[0].Altitude;
            }

            if (nextIdx == geometry.Count)
            {
                return geometry[geometry.Count - 1].Altitude;
            }

            var tDist = VTMath.InverseLerp(geometry[nextIdx - 1].Distance, geometry[nextIdx].Distance, distance);
            return VTMath.Lerp(geometry[nextIdx - 1].Altitude, geometry[nextIdx].Altitude, tDist);
        }

        /// <summary>
        /// An exact match on a point uses the segment that ends at that point. A distance at or
        /// before the start uses the first segment.
        /// </summary>
        public static double GetSlope(List<RouteGeometryPointData> geometry, double distance)
        {
            var nextIdx = IndexOfPointForDistance(geometry, distance);
            if (nextIdx == 0)
            {
                return GetSlopeAtSegment(geometry, 0);
            }

            if (nextIdx == geometry.Count)
            {
                return 0; // the end, just flat ground
            }

            return GetSlopeAtSegment(geometry, nextIdx - 1);
        }

        /// <summary>
        /// Rise over run: from 0 to 100 m with altitude 5 to 10 gives 0.05. A zero-length segment
        /// gives 0 instead of dividing by zero. index + 1 must be a valid index.
        /// </summary>
        public static double GetSlopeAtSegment(IReadOnlyList<RouteGeometryPointData> geometry, int index)
        {
            var prev = geometry[index];
            var next = geometry[index + 1];
            var distance = next.Distance - prev.Distance;
            if (Math.Abs(distance) < double.Epsilon)
            {
                return 0;
            }

            return (next.Altitude - prev.Altitude) / distance;
        }

        public static double MinAltitude(List<RouteGeometryPointData> geometry)
        {
            // NaN, not a sentinel altitude, marks an empty geometry.
            if (geometry.Count == 0)
            {
                return double.NaN;
            }

            var min = double.MaxValue;
            foreach (var point in geometry)
            {
                if (point.Altitude < min)
                {
                    min = point.Altitude;
                }
            }

            return min;
        }

        public static double MaxAltitude(List<RouteGeometryPointData> geometry)
        {
            if (geometry.Count == 0)
            {
                return double.NaN;
            }

            var max = double.MinValue;
            foreach (var point in geometry)
            {
                if (point.Altitude > max)
                {
                    max = point.Altitude;
                }
            }

            return max;
        }

        public static int IndexOfPointForDistance(List<RouteGeometryPointData> geometry, double distance)
        {
            routeGeometryPoint.Distance = distance;
            // BinarySearch returns the match index, or the bitwise complement of the insertion
            // point. For distances [0, 100, 200], searching 150 returns ~2, which is -3.
            var nextIdx = geometry.BinarySearch(routeGeometryPoint, DistanceComparator);

            // negative in case of not found
            if (nextIdx < 0)
            {
                // Flipping the complement gives the first point beyond the distance, or Count when
                // the distance is past the end.
                return ~nextIdx;
            }

            return nextIdx;
        }

        /// <summary>
        /// Copies coordinates and distances into parallel lists in point order, then loads them
        /// into the trajectory together.
        /// </summary>
        public static Trajectory TrajectoryForRoute(RouteDetailData route)
        {
            var trajectory = new Trajectory();
            var points = new List<PeldaRia.GeoMaths.GeoPoint>();
            var distances = new List<double>();
            foreach (var routeGeometryPointData in route.Geometry)
            {
                points.Add(new PeldaRia.GeoMaths.GeoPoint(
                    routeGeometryPointData.Latitude,
                    routeGeometryPointData.Longitude,
                    routeGeometryPointData.Altitude));
                distances.Add(routeGeometryPointData.Distance);
            }

            trajectory.Load(points, distances);
            return trajectory;
        }

        public static RouteVideoData GetVideoForQuality(IEnumerable<RouteVideoData> videos, int quality)
        {
            if (videos == null)
            {
                return null;
            }

            // If any video is OFlow, only OFlow videos are considered; otherwise only non-OFlow
            // ones.
            var isOFlow = videos.Any(v => v.IsOFlow);
            videos = videos.Where(v => v.IsOFlow == isOFlow);

            // Takes the highest quality not above the request. With qualities 720 and 1080, a
            // request of 1000 gets 720 and a request of 480 falls through to the lowest, 720. An
            // empty list gives null.
            var bestMatch = videos.Where(v => v.Quality <= quality).OrderByDescending(q => q.Quality).FirstOrDefault();
            if (bestMatch != null)
            {
                return bestMatch;
            }

            bestMatch = videos.OrderBy(q => q.Quality).FirstOrDefault();
            return bestMatch;
        }

        public static RouteVideoData GetVideoForQuality(RouteInfoData route, int quality)
        {
            return GetVideoForQuality(route.Videos, quality);
        }

        public static List<RouteDetailSplitData> InitSplitsFromRoute(RouteDetailData routeDetail)
        {
            // Null Splits starts from an empty list, and the copy leaves the route's own list
            // unchanged.
            var splits = routeDetail.Splits?.ToList() ?? new List<RouteDetailSplitData>();

            var finish = new RouteDetailSplitData
            {
                Distance = routeDetail.RouteInfo.Length,
                Name = "Finish".GetRouteString()
            };

            if (routeDetail.RouteInfo.IsMultiLap)
            {
                // The lap index of the finish equals the number of lap-finish splits already
                // present; two such splits give index 2.
                var lapIdx = splits.Count(s => s.IsLapFinish);
                finish.SetLapFinish(true, lapIdx);
            }

            splits.Add(finish);

            var count = splits.Count;
            // Duplicates are decided by RouteDetailSplitData equality; a warning is logged once
            // per route id when any are removed.
            splits = splits.Distinct().ToList();
            if (count > splits.Count)
            {
                log.OncePerApp("DuplicateSplit", routeDetail.Id)?.Warn(
                    $"{"DuplicateSplitsExistInRoute".GetRouteString()}: {routeDetail.Id} - {routeDetail.RouteInfo.Name}");
            }

            // The final list is sorted by distance, so the appended finish ends up in its place by
            // distance.
            return splits.OrderBy(s => s.Distance).ToList();
        }

        public static SportFlags GetSupportedSportsForRoute(RouteInfoData info)
        {
            // Starts with no flags and ORs in one flag for each sport the route suits.
            var supportedSports = (SportFlags)0;

            supportedSports |= info.SuitableForCycling ? SportFlags.Cycling : 0;
            supportedSports |= info.SuitableForRunning ? SportFlags.Running : 0;

            return supportedSports;
        }
    }
}
