/*
 * Subscription kinds for analytics, numbered 0 to 4, Free first.
 */
namespace Sydenor.Backend.AnalyticsNew.Model
{
    public enum AnalyticsSubscriptionType
    {
        Free = 0,
        Trial,
        Premium,
        Expired,
        Cancelled
    }
}
