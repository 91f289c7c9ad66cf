/*
 * Trial-extension failure reasons, with GeneralError listed after the specific ones.
 */
namespace Sydenor.Backend.User.Subscription.TrialExtension
{
    public enum ExtendTrialFailureReason
    {
        UserNotInCampaign,
        CampaignHasExpired,
        AnotherVoucherAlreadyInUse,
        SubscriptionNotInTrial,
        GeneralError
    }
}
