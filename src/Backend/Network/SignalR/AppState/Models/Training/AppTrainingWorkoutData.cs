/*
 * Workout training state: the base training fields plus remaining time and an interval id.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Training
{
    public class AppTrainingWorkoutData : AppTrainingData
    {
        public AppTrainingWorkoutData()
        {
        }

        [JsonProperty("remainingTime")]
        public double RemainingTime { get; set; }

        [JsonProperty("intervalId")]
        public int IntervalId { get; set; }
    }
}
