/*
 * JSON model of a geographic position with longitude and latitude as doubles; the empty
 * constructor allows creating it without arguments.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class GpsPositionData
    {
        public GpsPositionData()
        {
        }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }
    }
}
