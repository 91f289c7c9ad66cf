using MPCommon.Messages;
using PeldaRia.Trajectories;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// What a network controller needs to know: the route (its trajectory places the other
    /// riders), the sport, who the client is and the multiplayer server's "host:port".
    /// </summary>
    public class NetworkControllerSetting
    {
        public Trajectory Trajectory { get; set; }
        public int RouteId { get; set; }
        public SportProfile Sport { get; set; }
        public string MpClientAppId { get; set; }
        public string MpEndPointUrl { get; set; }
        public ConnectionLimitationStatus ConnectionLimitation { get; set; }
    }
}
