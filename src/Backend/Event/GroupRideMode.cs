namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Reality: every rider rides at their own pace. Magnet: riders are held together with the
    /// leader.
    /// </summary>
    public enum GroupRideMode
    {
        Reality,
        Magnet
    }
}
