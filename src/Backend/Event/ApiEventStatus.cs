namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Event status as the event list filter sends it: Planned (not started), Active (running).
    /// </summary>
    public enum ApiEventStatus
    {
        Planned,
        Active
    }
}
