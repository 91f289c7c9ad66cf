/*
 * Reasons access can be limited, with None as the zero default.
 */
namespace Sydenor.Backend.User.Subscription
{
    public enum LimitedAccessType
    {
        None,
        VerifyEmail,
        TrialExpired,
        SubscriptionExpired,
        DeviceNotAllowed,
        Offline
    }
}
