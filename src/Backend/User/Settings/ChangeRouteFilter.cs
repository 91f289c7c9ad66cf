/*
 * Holds optional category and route ordering values for a route filter change.
 */
namespace Sydenor.Backend.User.Settings
{
    public class ChangeRouteFilter
	{
		public int? CategoryId { get; set; }
		
		public RouteOrder? RouteOrder { get; set; }
		
		public RouteOrderType? RouteOrderType { get; set; }
	}
}
