using System.Runtime.Serialization;
using MPCommon.Messages;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// The multiplayer server of a route or an online race, as the gateway's
    /// /multiplayer/server answers: {"connectionString": "host:port", "connectionLimitation": "None"}.
    /// </summary>
    public class MultiplayerServerInfo
    {
        [DataMember(Name = "connectionString")]
        public string ConnectionString { get; set; }

        [DataMember(Name = "connectionLimitation")]
        public ConnectionLimitationStatus ConnectionLimitation { get; set; }
    }
}
