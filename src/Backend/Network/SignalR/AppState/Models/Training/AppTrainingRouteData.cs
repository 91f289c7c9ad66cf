/*
 * Route training state: the base training fields plus elevation gain, an optional elevation to
 * climb and a list of riders.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Training
{
    public class AppTrainingRouteData : AppTrainingData
    {
        public AppTrainingRouteData()
        {
        }

        [JsonProperty("elevationGain")]
        public double ElevationGain { get; set; }

        /// <summary>
        /// Being nullable, this field can carry no value at all.
        /// </summary>
        [JsonProperty("elevationToClimb")]
        public double? ElevationToClimb { get; set; }

        [JsonProperty("riders")]
        public List<AppTrainingRiderData> Riders { get; set; }
    }
}
