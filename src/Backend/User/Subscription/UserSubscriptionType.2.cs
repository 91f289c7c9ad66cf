/*
 * Subscription tiers None, Standard and Premium, with None as the zero default.
 */
namespace Sydenor.Backend.User.Subscription
{
    public enum UserSubscriptionType
    {
        None,
        Standard,
        Premium
    }
}
