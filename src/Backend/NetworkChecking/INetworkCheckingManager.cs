/*
 * Refreshes through IRefreshable.RefreshAsync and exposes the latest NetworkCheckingStatus as
 * CurrentStatus.
 */
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Refreshing;

namespace Sydenor.Backend.NetworkChecking
{
    public interface INetworkCheckingManager : IRefreshable
    {
        NetworkCheckingStatus CurrentStatus { get; }
    }
}
