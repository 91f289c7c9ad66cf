namespace MPCommon.Messages
{
    /// <summary>
    /// What a rider's training is doing; sent as one byte.
    /// </summary>
    public enum RiderStatus : byte
    {
        Prepared,
        Running,
        Paused,
        Finished
    }
}
