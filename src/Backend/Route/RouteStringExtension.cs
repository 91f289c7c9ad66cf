namespace Sydenor.Backend.Route
{
    public static class RouteStringExtension
    {
        /// <summary>
        /// The text of a route key (split names, route messages) in the current language.
        /// </summary>
        public static string GetRouteString(this string key)
        {
            return I18n.Backend.Get(key);
        }
    }
}
