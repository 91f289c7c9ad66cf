/*
 * Start payload that adds an integer "routeId" to the inherited fields.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    public class CompAppStartWorkoutAction : CompAppStartTrainingSessionAction
    {
        [JsonProperty("routeId")]
        public int RouteId { get; set; }
    }
}
