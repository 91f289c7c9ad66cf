/*
 * JSON model for session totals, holding elapsed time and distance as doubles under the keys time
 * and distance.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppTrainingSessionSummaryTotalData
    {
        [JsonProperty("time")]
        public double Time { get; set; }

        [JsonProperty("distance")]
        public double Distance { get; set; }
    }
}
