using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models
{
	/// <summary>
	/// Class send to CompApp with information about Sydenor device
	/// </summary>
	public class CompAppHandshakeData
	{
		/// <summary>
		/// Version of the Sydenor application
		/// </summary>
		[JsonProperty("version")]
		public string Version { get; set; }
		/// <summary>
		/// Sydenor SignalR protocol version
		/// </summary>
		[JsonProperty("protocol")]
		public int Protocol { get; set; }

		/// <summary>
		/// name of Sydenor device
		/// </summary>
		[JsonProperty("deviceName")]
		public string DeviceName { get; set; }
	}
}
