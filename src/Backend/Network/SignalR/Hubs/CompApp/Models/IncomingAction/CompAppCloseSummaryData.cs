/*
 * JSON payload holding a single "save" flag.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    public class CompAppCloseSummaryData
    {
        [JsonProperty("save")]
        public bool Save { get; set; }
    }
}
