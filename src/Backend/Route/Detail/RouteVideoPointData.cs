namespace Sydenor.Backend.Route.Detail
{
    /// <summary>
    /// Ties a distance on the route to a moment in the video.
    /// </summary>
    public class RouteVideoPointData
    {
        /// <summary>
        /// Vzdalenost od startu v metrech.
        /// </summary>
        public double Distance;
        /// <summary>
        /// Cas ve videu v milisekundach.
        /// </summary>
        public double VideoTime;
    }
}
