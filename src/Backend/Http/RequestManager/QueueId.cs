namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// Request queues of HttpRequestManager; each queue has its own HttpClient and limit of
    /// requests running at once.
    /// </summary>
    public enum QueueId
    {
        Main,
        Videos,
        Jerseys,
        Models,
        Panoramas,
        ServiceRequests,
        NetworkChecking,
        Activities
    }
}
