/*
 * Builds the query for one page of virtual partner records on a route and parses the response into
 * VirtualPartnerData. Only one filter criterion is sent, chosen by priority: user name, then watts
 * per kilogram, then duration. Ordering is added only when the filter yields an order field. Limit
 * and offset are always sent for paging.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public class ApiOperationGetVirtualPartners : Api.ApiOperation<IReadOnlyList<VirtualPartnerData>>
    {
        private readonly int routeId;
        private readonly int limit;
        private readonly int offset;
        private readonly VirtualPartnerFilter filter;

        public ApiOperationGetVirtualPartners(int routeId, VirtualPartnerFilter filter, int limit, int offset)
            : base(null, null)
        {
            this.routeId = routeId;
            this.filter = filter;
            this.offset = offset;
            this.limit = limit;
        }

        // url for API call with path
        protected override string Uri => "/route/virtualpartners";

        // add parameters to request
        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = routeId.ToString();
            // Because of the priority, a filter holding both UserName and Time sends only
            // username.
            if (!string.IsNullOrEmpty(filter.UserName))
            {
                p["username"] = filter.UserName;
            }
            else if (filter.WattKg.HasValue)
            {
                // Invariant culture keeps a dot as the decimal separator, so 3.5 is sent as "3.5"
                // whatever the locale.
                p["wattkg"] = filter.WattKg.Value.ToString(CultureInfo.InvariantCulture);
            }
            else if (filter.Time.HasValue)
            {
                // Duration is sent as total milliseconds, so 00:12:33 becomes 753000.
                p["duration"] = filter.Time.Value.TotalMilliseconds.ToString();
            }

            (string orderby, string orderdir) = filter.GetOrder();
            if (!string.IsNullOrEmpty(orderby))
            {
                p["orderby"] = orderby;
                p["orderdir"] = orderdir;
            }

            p["limit"] = limit.ToString();
            p["offset"] = offset.ToString();
        }

        // parse JSON and return a list of backend records
        protected override IReadOnlyList<VirtualPartnerData> ParseResultArray(IList<object> json)
        {
            return VirtualPartnerDataFactory.ParseRouteRecords(json);
        }

        // return empty list if backend does not return any record
        protected override IReadOnlyList<VirtualPartnerData> ParseResult(object obj)
        {
            // A null response skips the base parser and goes straight to ParseResultArray with a
            // null array.
            if (obj != null)
                return base.ParseResult(obj);
            return ParseResultArray(null);
        }
    }
}
