/*
 * WithCollectedData returns the same interface type, so calls chain before SendAsync.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    using System.Threading.Tasks;

    public interface ILowMemoryEventDataCollector
    {

        ILowMemoryEventDataCollector WithCollectedData();

        Task SendAsync();
    }
}
