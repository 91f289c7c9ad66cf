namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// Unavailable: no stick; NotReady: the stick is being set up; ReadyNoChannelAvailable: ready
    /// but every channel is taken.
    /// </summary>
    public enum AntState
    {
        Unavailable,
        NotReady,
        Ready,
        ReadyNoChannelAvailable
    }
}
