/*
 * How far a route has been ridden: NotRidden, InProgress, then Completed.
 */
namespace Sydenor.Backend.Route
{
    public enum RouteCompletion
    {
        NotRidden,
        InProgress,
        Completed
    }
}
