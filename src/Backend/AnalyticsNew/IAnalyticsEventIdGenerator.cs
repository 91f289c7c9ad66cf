/*
 * Produces analytic event ids as unsigned 32-bit numbers.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    public interface IAnalyticsEventIdGenerator
    {
        uint GenerateEventId();
    }
}
