using System.Collections.Generic;
using System.Linq;
using fastJSON;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Emulates a multi-lap event on a single-lap route: the route is laid end to end once for
    /// each lap.
    /// </summary>
    public static class MultiLapRouteUtils
    {
        /// <summary>
        /// Distance ridden in the current lap, e.g. 2500 m on a 1000 m lap gives 500 m. A lap
        /// length of 0 or less gives the route distance unchanged.
        /// </summary>
        public static double GetLapDistance(double routeDistance, double lapLength)
        {
            return lapLength > 0 ? routeDistance % lapLength : routeDistance;
        }

        /// <summary>
        /// A copy of the route repeated laps times: geometry and splits are repeated with the
        /// distance shifted by one lap each time, a lap finish split ends every lap but the last
        /// (the finish ends that one), and the info reports the total length and climb with the
        /// single lap as LapLength and LapUpclimb. Video points stay those of one lap, because the
        /// video is replayed for each lap. Fewer than two laps give the route unchanged.
        /// </summary>
        public static RouteDetailData CreateMultiLapRouteDetail(RouteDetailData route, int laps)
        {
            if (route?.RouteInfo == null || laps < 2)
            {
                return route;
            }

            var lapLength = route.RouteInfo.Length;
            var lapUpclimb = route.RouteInfo.Upclimb;

            var info = JSON.DeepCopy(route.RouteInfo);
            info.Length = lapLength * laps;
            info.Upclimb = lapUpclimb * laps;
            info.IsMultiLap = true;
            info.SetLapLength(lapLength);
            info.SetLapUpclimb(lapUpclimb);

            var geometry = new List<RouteGeometryPointData>();
            var splits = new List<RouteDetailSplitData>();
            var lapSplits = (route.Splits ?? new List<RouteDetailSplitData>())
                .Where(s => !s.IsLapFinish && s.Distance > 0 && s.Distance < lapLength)
                .ToList();

            for (int lap = 0; lap < laps; lap++)
            {
                var offset = lap * lapLength;

                // The first point of a later lap lies where the previous lap ended.
                foreach (var point in (route.Geometry ?? new List<RouteGeometryPointData>()).Skip(lap == 0 ? 0 : 1))
                {
                    geometry.Add(new RouteGeometryPointData
                    {
                        Latitude = point.Latitude,
                        Longitude = point.Longitude,
                        Altitude = point.Altitude,
                        Distance = point.Distance + offset
                    });
                }

                foreach (var split in lapSplits)
                {
                    splits.Add(new RouteDetailSplitData { Distance = split.Distance + offset, Name = split.Name });
                }

                if (lap < laps - 1)
                {
                    var lapFinish = new RouteDetailSplitData
                    {
                        Distance = offset + lapLength,
                        Name = "LapFinish".GetRouteString()
                    };
                    lapFinish.SetLapFinish(true, lap);
                    splits.Add(lapFinish);
                }
            }

            return new RouteDetailData
            {
                Id = route.Id,
                RouteInfo = info,
                Geometry = geometry,
                VideoPoints = route.VideoPoints,
                Splits = splits
            };
        }
    }
}
