/*
 * Groups named event collectors, reachable by name through the indexer, and sends them all
 * together.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    using System.Threading.Tasks;

    public interface IGroupAnalyticEventsDataCollector
    {
        IAnalyticEventDataCollector AddEvent(string name);

        IAnalyticEventDataCollector this[string name] { get; }

        Task SendAllAsync();
    }
}
