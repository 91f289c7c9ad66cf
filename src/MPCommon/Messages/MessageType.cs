namespace MPCommon.Messages
{
    /// <summary>
    /// First byte of every multiplayer message; the bodies are described in NetworkController.
    /// </summary>
    public enum MessageType : byte
    {
        // client -> server
        RuntimeData = 1,
        SplitResult = 2,
        RequestSplitResults = 3,

        // server -> client
        Welcome = 10,
        RiderConnected = 11,
        RiderDisconnected = 12,
        RidersRuntimeData = 13,
        RiderStatus = 14,
        SplitResults = 15,
        FinishConfirmed = 16
    }
}
