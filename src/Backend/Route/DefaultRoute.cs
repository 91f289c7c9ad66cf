using System.Linq;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Routes the app falls back to: the default route of each sport, and the routes offered to
    /// trial users, three for each ride duration. The API must know these ids.
    /// </summary>
    public static class DefaultRoute
    {
        public const int DefaultCyclingRouteId = 11;
        public const int DefaultRunningRouteId = 12;

        /// <summary>
        /// Rides of 15 to 30 minutes.
        /// </summary>
        public static readonly int[] TrialRoutesShort = { 11, 12, 13 };

        /// <summary>
        /// Rides of 30 to 60 minutes.
        /// </summary>
        public static readonly int[] TrialRoutesMedium = { 14, 15, 16 };

        /// <summary>
        /// Rides of over 60 minutes.
        /// </summary>
        public static readonly int[] TrialRoutesLong = { 17, 18, 19 };

        /// <summary>
        /// Every trial route, short ones first; they are loaded before a trial user starts.
        /// </summary>
        public static readonly int[] TrialRecommendedRoutes =
            TrialRoutesShort.Concat(TrialRoutesMedium).Concat(TrialRoutesLong).ToArray();

        public static int GetDefaultRouteId(SportProfile sportProfile)
        {
            return sportProfile == SportProfile.Running ? DefaultRunningRouteId : DefaultCyclingRouteId;
        }

        /// <summary>
        /// The info of the sport's default route for when the route is not stored yet: only its id
        /// and sport are known until its detail is downloaded.
        /// </summary>
        public static RouteInfoData GetDefaultRouteInfo(SportProfile sportProfile)
        {
            return new RouteInfoData
            {
                Id = GetDefaultRouteId(sportProfile),
                SuitableForCycling = sportProfile != SportProfile.Running,
                SuitableForRunning = sportProfile == SportProfile.Running
            };
        }
    }
}
