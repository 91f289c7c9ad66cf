/*
 * Describes the API call for a route's split results. It sends the route id with a fixed
 * formula-version list to the split-results endpoint and expects a JSON array, which
 * RouteDataFactory parses into a read-only list. Unlike the detail operation, it passes no
 * ApiManager to the base.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route.Detail
{
    public class ApiOperationGetRouteSplitResults : ApiOperation<IReadOnlyList<RouteSplitResultData>>
    {
        private readonly int routeId;
        
        public ApiOperationGetRouteSplitResults(int routeId) : base()
        {
            this.routeId = routeId;
        }


        protected override string Uri => "/route/splitresults";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = routeId.ToString();            
            p["formulaversions"] = "[3]";
        }

        protected override IReadOnlyList<RouteSplitResultData> ParseResultArray(IList<object> json)
        {
            return RouteDataFactory.ParseSplitResults(json);
        }
    }
    
}
