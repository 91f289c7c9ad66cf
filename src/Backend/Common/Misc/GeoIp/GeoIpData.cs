/*
 * Result of the GeoIP lookup. The properties map from the JSON fields countryCode, latitude and
 * longitude.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Common.Misc.GeoIp
{
    public class GeoIpData
    {
        [DataMember(Name = "countryCode")]
        public string CountryCode { get; set; }

        [DataMember(Name = "latitude")]
        public double Latitude { get; set; }

        [DataMember(Name = "longitude")]
        public double Longitude { get; set; }
    }
}
