/*
 * JSON payload: "recommId" is read into RecommendId, and "itemId" is an integer.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    public class CompAppStartTrainingSessionAction
    {
        [JsonProperty("recommId")]
        public string RecommendId { get; set; }
        [JsonProperty("itemId")]
        public int ItemId { get; set; }
    }
}
