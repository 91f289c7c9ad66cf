namespace Sydenor.Backend.Event
{
    /// <summary>
    /// A rider of an event: Registered before riding, Running while in the event, then Finished.
    /// </summary>
    public enum EventRiderStatus
    {
        Registered,
        Running,
        Finished
    }
}
