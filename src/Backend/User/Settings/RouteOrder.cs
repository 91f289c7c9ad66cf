/*
 * Sort direction and sort key for routes; Ascending and Name are the zero defaults.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum RouteOrder
    {
        Ascending,
        Descending
    }

    public enum RouteOrderType
    {
        Name,
        Distance,
        Duration,
        Rating,
        Riders,
        MaxGrade
    }
}
