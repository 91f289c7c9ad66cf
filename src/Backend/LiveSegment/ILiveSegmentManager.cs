using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.Backend.LiveSegment
{
    /// <summary>
    /// Loads the Strava live segments of a route.
    /// </summary>
    public interface ILiveSegmentManager
    {
        /// <summary>
        /// Never throws: a failure gives a result whose ConnectionType is Error.
        /// </summary>
        Task<RouteLiveSegments> GetLiveSegmentsAsync(int routeId, CancellationToken ct = default(CancellationToken));
    }
}
