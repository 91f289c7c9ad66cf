/*
 * Failure codes with explicit numbers: Unspecified is 0, and the rest are 4082 to 4086 plus 4089.
 * Casting 4087 or 4088 gives an unnamed value.
 */
namespace Sydenor.Backend.User.Subscription.Store
{
    public enum BindingFailureReason
    {
        Unspecified = 0,
        SubscriptionExpired = 4082,
        ReceiptIsEmpty = 4083,
        DeviceIgnored = 4084,
        UserHasSubscription = 4085,
        SubscriptionVerificationFailed = 4086,
        SubscriptionVerificationFailed2 = 4089
    }
}
