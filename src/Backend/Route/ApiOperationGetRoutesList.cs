/*
 * Fetches route lists from /route/list. Both constructors end with a RouteSearchFilter;
 * SetUpParameters turns that filter and the new-user-trial flag into request parameters, adding
 * only what is set, and ParseResultArray hands the returned JSON array to
 * RouteDataFactory.ParseRouteInfoList.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Lists the routes of a category or the routes matching a search. Parameters left out when
    /// unset: category (id), name, suitableforcycling / suitableforrunning ("1" for the sport),
    /// supportsar, arfirst and newusertrial ("1"). The result is a JSON array of route infos (see
    /// RouteDataFactory).
    /// </summary>
    public class ApiOperationGetRoutesList : ApiOperation<IReadOnlyList<RouteInfoData>>
    {
        private readonly RouteSearchFilter filter;
        /// <summary>
        /// Only the category constructor sets it; the filter constructor leaves it false, so
        /// searches never send newusertrial.
        /// </summary>
        private readonly bool newUserTrial;

        public ApiOperationGetRoutesList(int categoryId, SportProfile sportProfile, bool newUserTrial)
        {
            filter = new RouteSearchFilter
            {
                CategoryId = categoryId,
                SportProfile = sportProfile
            };
            this.newUserTrial = newUserTrial;
        }

        public ApiOperationGetRoutesList(RouteSearchFilter filter)
        {
            // A null filter is rejected here rather than when parameters are built.
            this.filter = filter ?? throw new ArgumentNullException(nameof(filter));
        }

        protected override string Uri => "/route/list";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // A category id of 0 or below counts as unset and is left out.
            if (filter.CategoryId > 0)
            {
                p["category"] = filter.CategoryId.ToString(CultureInfo.InvariantCulture);
            }

            // Both null and empty names are left out.
            if (!string.IsNullOrEmpty(filter.Name))
            {
                p["name"] = filter.Name;
            }

            // Only cycling and running add a flag; any other profile sends neither.
            switch (filter.SportProfile)
            {
                case SportProfile.Cycling:
                    p["suitableforcycling"] = "1";
                    break;
                case SportProfile.Running:
                    p["suitableforrunning"] = "1";
                    break;
            }

            if (filter.SupportsAr)
            {
                p["supportsar"] = "1";
            }

            if (filter.ArFirst)
            {
                p["arfirst"] = "1";
            }

            if (newUserTrial)
            {
                p["newusertrial"] = "1";
            }
        }

        /// <summary>
        /// The whole array goes to the shared route-info parser, so list entries are read exactly
        /// like the route object inside a detail.
        /// </summary>
        protected override IReadOnlyList<RouteInfoData> ParseResultArray(IList<object> json)
        {
            return RouteDataFactory.ParseRouteInfoList(json);
        }
    }
}
