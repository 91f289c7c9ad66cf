/*
 * Message published when the network checking status changes, carrying the new status.
 */
using Sydenor.Backend.NetworkChecking.Model;

namespace Sydenor.Backend.NetworkChecking
{
    public class NetworkStatusChangedMessage
    {
        public NetworkStatusChangedMessage(NetworkCheckingStatus status)
        {
            Status = status;
        }

        public NetworkCheckingStatus Status { get; }
    }
}
