/*
 * Pairs a distance along a route with the list of user results recorded at that point.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Route.Detail
{
    public class RouteSplitResultData
    {
        public double Distance;
        public List<UserSplitResultData> UserResults;
    }
}
