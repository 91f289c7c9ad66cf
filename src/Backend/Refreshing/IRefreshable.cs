/*
 * A single awaitable RefreshAsync call, which INetworkCheckingManager and IUserManager both
 * extend.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Refreshing
{
    public interface IRefreshable
    {
        Task RefreshAsync();
    }
}
