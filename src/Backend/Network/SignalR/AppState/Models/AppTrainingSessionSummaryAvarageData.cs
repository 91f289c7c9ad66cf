/*
 * JSON payload of session averages for speed, cadence, power and heart rate, each as a double.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppTrainingSessionSummaryAvarageData
    {
        [JsonProperty("speed")]
        public double Speed { get; set; }

        [JsonProperty("cadence")]
        public double Cadence { get; set; }

        [JsonProperty("power")]
        public double Power { get; set; }

        [JsonProperty("heartRate")]
        public double HeartRate { get; set; }
    }
}
