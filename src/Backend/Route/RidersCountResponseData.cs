using System.Runtime.Serialization;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Answer of the gateway's riders count: {"count": int}, the riders on the route now.
    /// </summary>
    public class RidersCountResponseData
    {
        [DataMember(Name = "count")] public int Count { get; set; }
    }
}
