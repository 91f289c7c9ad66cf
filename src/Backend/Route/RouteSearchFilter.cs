/*
 * Holds the criteria for a route search; SportProfile defaults to cycling and
 * RouteManager.SearchRoutes overwrites it.
 */
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route
{
    public class RouteSearchFilter
    {
        public SportProfile SportProfile { get; set; } = SportProfile.Cycling;
        public int CategoryId { get; set; }
        public string Name { get; set; }
        public bool SupportsAr { get; set; }
        public bool ArFirst { get; set; }
    }
}
