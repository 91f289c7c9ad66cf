/*
 * Mutable latitude and longitude pair, with no validation or range checks.
 */
namespace Sydenor.Backend.Common.Model
{
    public class GpsLocation
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
