/*
 * Requests a next-route recommendation for a route id; recommId is optional and defaults to null.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Recombee.Models;

namespace Sydenor.Backend.Recombee
{
    public interface IRecombeeManager
    {
        Task<RecombeeResult<RecombeeItemData>> RecommendRideNextRoute(string routeId, string recommId = null);
    }
}
