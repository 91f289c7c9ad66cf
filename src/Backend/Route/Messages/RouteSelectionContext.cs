/*
 * Where a route was picked from: the dashboard or a workout.
 */
namespace Sydenor.Backend.Route.Messages
{
    public enum RouteSelectionContext
    {
        DashboardRoute,
        WorkoutRoute
    }
}
