namespace Sydenor.Backend.Event
{
    /// <summary>
    /// The event lists of the dashboard: the user's own events, the running ones and the upcoming
    /// ones.
    /// </summary>
    public enum EventsListFilter
    {
        My,
        Current,
        Upcoming
    }
}
