/*
 * JSON model for a rider in a training, with name, GPS position and distance along the map.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Training
{
    public class AppTrainingRiderData
    {
        public AppTrainingRiderData()
        {
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("gpsPosition")]
        public GpsPositionData GpsPosition { get; set; }

        [JsonProperty("mapDistance")]
        public double MapDistance { get; set; }
    }
}
