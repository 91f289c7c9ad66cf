/*
 * Base app state sent to the companion app, serialized as "state".
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppStateData
    {
        [JsonProperty("state")]
        public AppStateType State { get; set; } = AppStateType.NoRide;
    }
}
