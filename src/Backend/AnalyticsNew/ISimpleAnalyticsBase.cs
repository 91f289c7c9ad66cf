/*
 * Minimal analytics contract: a single asynchronous Send with no result.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    using System.Threading.Tasks;

    public interface ISimpleAnalyticsBase
    {
        Task Send();
    }
}
