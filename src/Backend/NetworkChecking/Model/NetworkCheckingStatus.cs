namespace Sydenor.Backend.NetworkChecking.Model
{
    public class NetworkCheckingStatus
    {
        public NetworkCheckingStatus(NetworkCheckingStatusType status)
        {
            Status = status;
        }

        public NetworkCheckingStatusType Status { get; }

        /// <summary>
        /// True only when the API answers; a reachable network whose API does not is not connected.
        /// </summary>
        public bool IsNetworkConnected => Status == NetworkCheckingStatusType.Connected;

        public override string ToString()
        {
            return Status.ToString();
        }
    }
}
