/*
 * JSON payload of integer career points, split into ride and bonus.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppTrainingSessionSummaryCareerPointsData
    {
        [JsonProperty("ride")]
        public int Ride { get; set; }

        [JsonProperty("bonus")]
        public int Bonus { get; set; }
    }
}
