/*
 * JSON payload of a changePosition action, holding a single distance.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
	public class CompAppChangePositionData
	{
		[JsonProperty("distance")]
		public double Distance { get; set; }
	}
}
