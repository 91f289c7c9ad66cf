namespace MPCommon
{
    /// <summary>
    /// State of the multiplayer client's connection. The refusals are what the server answers a
    /// connect request with (see the protocol in NetworkController).
    /// </summary>
    public enum ClientState
    {
        Disconnected,
        Connecting,
        Connected,
        DisconnectedByNetwork,
        ServerRefusedOldClient,
        ServerRefusedRiderAlreadyConnected,
        Banned
    }
}
