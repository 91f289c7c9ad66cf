/*
 * Serializable container for what is loaded about one route: its summary info, the geometry and
 * video points along its distance, its named splits, and the Record and UserRecord times.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Route.Detail
{
    [Serializable]
    public class RouteDetailData : BaseData
    {
        public RouteInfoData RouteInfo;
        public List<RouteGeometryPointData> Geometry;
        public List<RouteVideoPointData> VideoPoints;
        public List<RouteDetailSplitData> Splits;
        public TimeSpan Record;
        public TimeSpan UserRecord;
    }
}
