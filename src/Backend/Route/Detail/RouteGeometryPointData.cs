namespace Sydenor.Backend.Route.Detail
{
    /// <summary>
    /// One point of the route geometry.
    /// </summary>
    public class RouteGeometryPointData
    {        
        public double Latitude;

        public double Longitude;

        /// <summary>
        /// Vzdálenost od startu v metrech.
        /// </summary>
        public double Distance;

        public double Altitude;
    }
}
