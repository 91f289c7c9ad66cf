/*
 * Base JSON model for live training state: GPS position, travelled and map distance, elapsed time
 * and sensor readings. The route and workout models extend it with their own fields.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Training
{
    public class AppTrainingData
    {
        public AppTrainingData()
        {
        }

        [JsonProperty("gpsPosition")]
        public GpsPositionData GpsPosition { get; set; }

        [JsonProperty("travelledDistance")]
        public double TravelledDistance { get; set; }

        [JsonProperty("mapDistance")]
        public double MapDistance { get; set; }

        [JsonProperty("elapsedTime")]
        public double ElapsedTime { get; set; }

        /// <summary>
        /// Sensor readings are keyed by string names, each holding a double value.
        /// </summary>
        [JsonProperty("sensors")]
        public Dictionary<string, double> Sensors { get; set; }
    }
}
