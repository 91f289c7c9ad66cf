/*
 * Describes the API call that loads one route's detail. The base ApiOperation gets the endpoint
 * path and the request parameters, a fixed version 2 and the route id, and the JSON object that
 * comes back is turned into RouteDetailData by RouteDataFactory.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Route.Detail
{
    public class ApiOperationGetRouteDetail : ApiOperation<RouteDetailData>
    {
        readonly int routeId;

        public ApiOperationGetRouteDetail(int routeId, ApiManager apiManager = null) : base(apiManager)
        {
            this.routeId = routeId;
        }


        protected override string Uri
        {
            get
            {
                return "/route/detail";
            }
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["v"] = "2";
            p["routeid"] = routeId.ToString();
        }

        protected override RouteDetailData ParseResultObject(IDictionary<string, object> json)
        {
            return RouteDataFactory.ParseDetail(json);
        }
    }
}
