/*
 * Helpers on RouteDetailData: a hash over the JSON of the geometry and the video points, and a
 * check that the loaded detail agrees with the route's stated length.
 */
using System.Linq;
using fastJSON;
using Sydenor.Backend.Route.Detail;
using PeldaRia.Backend.Utils;

namespace Sydenor.Backend.Route.Extensions
{
    public static class RouteDetailDataExtension
    {
        public static string GeoAndVideoHash(this RouteDetailData data)
        {
            return InsecureHasher.HashUtf8(JSON.ToJSON(data.Geometry) + JSON.ToJSON(data.VideoPoints));
        }

        public static bool CheckRouteConsistency(this RouteDetailData routeDetail)
        {
            if (routeDetail?.RouteInfo == null)
            {
                return false;
            }

            if (routeDetail.Geometry == null || routeDetail.Geometry.Count < 2)
            {
                return false;
            }

            // Exact double comparison: the last geometry point's distance must equal the stated
            // Length. Routes without video need only this.
            bool isDetailLengthOk = routeDetail.RouteInfo.Length == routeDetail.Geometry.Last().Distance;
            if (!routeDetail.RouteInfo.HasVideo)
            {
                return isDetailLengthOk;
            }

            if (routeDetail.VideoPoints == null || routeDetail.VideoPoints.Count < 2)
            {
                return false;
            }

            // AR routes need video points that end exactly at the route length; other video routes
            // may end at or before it. For example, a length of 10000 with video ending at 9980
            // passes for a plain video route but fails for AR.
            if (routeDetail.RouteInfo.IsAr)
            {
                return isDetailLengthOk && routeDetail.VideoPoints.Last().Distance == routeDetail.RouteInfo.Length;
            }

            return isDetailLengthOk && routeDetail.VideoPoints.Last().Distance <= routeDetail.RouteInfo.Length;
        }
    }
}
