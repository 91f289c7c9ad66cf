/*
 * Publishes analytic events singly, as a batch or as a container; each call returns a boolean
 * task.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    using System.Threading.Tasks;

    using Sydenor.Backend.AnalyticsNew.Model;

    public interface IAnalyticEventPublisher
    {
        Task<bool> PublishAsync(AnalyticEvent ae);

        Task<bool> PublishAllAsync(System.Collections.Generic.IEnumerable<AnalyticEvent> events);

        Task<bool> PublishContainerAsync(AnalyticEventsContainer container);
    }
}
