/*
 * Turns a route rider into a new RiderWrapper for the riders list by copying each field across one
 * to one. Only NameLong is changed on the way: a null one becomes an empty string, so the list
 * never gets a null long name.
 */
using Sydenor.Backend.Training.Riders;

namespace Sydenor.UI.Training.RidersList
{
    public static class RouteRiderWrapperExtension
    {
        public static RiderWrapper ConvertToWrapperClass(this IRouteRider thiz)
        {
            return new RiderWrapper
            {
                Id = thiz.Id,
                UserId = thiz.UserId,
                NameShort = thiz.NameShort,
                NameLong = thiz.NameLong ?? string.Empty,
                Team = thiz.Team,
                CountryCode = thiz.CountryCode,
                AvatarUrl = thiz.AvatarUrl,
                Gender = thiz.Gender,
                UserColor = thiz.UserColor,
                RouteDistance = thiz.RouteDistance
            };
        }
    }
}
