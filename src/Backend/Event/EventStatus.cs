namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Life cycle of an event: Planned, then Entering shortly before the start while riders join,
    /// Running once started, then Finished.
    /// </summary>
    public enum EventStatus
    {
        Planned,
        Entering,
        Running,
        Finished
    }
}
