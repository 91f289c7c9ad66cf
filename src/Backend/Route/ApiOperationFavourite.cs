/*
 * Builds the request that marks or unmarks a route as a user favourite. One class serves both
 * directions: the enum picks PUT for Add and DELETE for Remove on the same path, and the route id
 * always goes out as the routeid parameter.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route
{
    public enum OperationFavouriteType
    {
        Add,
        Remove
    }

    public class ApiOperationFavourite : ApiOperation
    {
        private readonly OperationFavouriteType type;
        private readonly int routeId;

        protected override string Uri => "/user/route/favourite";

        protected override HttpMethod HttpMethod => type == OperationFavouriteType.Add ? HttpMethod.Put : HttpMethod.Delete;

        public ApiOperationFavourite(int routeId, OperationFavouriteType type) : base(null)
        {
            this.routeId = routeId;
            this.type = type;
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = routeId.ToString();
        }
    }
}
