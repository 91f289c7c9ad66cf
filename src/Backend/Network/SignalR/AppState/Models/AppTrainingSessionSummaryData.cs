/*
 * JSON model for a training session summary, grouping career points, averages and totals as nested
 * objects under the keys careerPoints, average and total.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppTrainingSessionSummaryData
    {
        [JsonProperty("careerPoints")]
        public AppTrainingSessionSummaryCareerPointsData CareerPoints { get; set; }
        [JsonProperty("average")]
        public AppTrainingSessionSummaryAvarageData Averages { get; set; }
        [JsonProperty("total")]
        public AppTrainingSessionSummaryTotalData Totals { get; set; }
    }
}
