using System.Runtime.Serialization;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models
{
	/// <summary>
	/// Model class with data returned from CompApp via SignalR.
	/// </summary>
	public class CompAppConnectionData
	{
		/// <summary>
		/// The names follow the camelCase keys of the incoming data.
		/// </summary>
		[DataMember(Name = "version")]
		public string Version { get; set; }
		[DataMember(Name = "deviceName")]
		public string DeviceName { get; set; }
		[DataMember(Name = "protocol")]
		public int Protocol { get; set; }
	}
}
