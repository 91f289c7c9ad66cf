using LiteNetLib;

namespace MPCommon.Monitoring
{
    /// <summary>
    /// Told by the multiplayer client about its connection: each connect, each disconnect with its
    /// reason and each latency sample in milliseconds.
    /// </summary>
    public interface IMpMonitor
    {
        void OnConnect();

        void OnDisconnect(DisconnectInfo disconnectInfo);

        void OnLatency(int latency);
    }
}
