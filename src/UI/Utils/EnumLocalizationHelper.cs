/*
 * Maps a nullable trial-extension failure reason to localized dashboard text. A null reason,
 * GeneralError and any value without its own case all give the same generic error message.
 */
using Sydenor.Backend.User.Subscription.TrialExtension;

namespace Sydenor.UI.Utils
{
	public static class EnumLocalizationHelper
	{
		public static string ToLocalizationString(this ExtendTrialFailureReason? reason)
		{
			if (reason.HasValue)
			{
				switch (reason.Value)
				{
					case ExtendTrialFailureReason.UserNotInCampaign:
						return I18n.Dashboard.Get("userNotInCampaign");
					case ExtendTrialFailureReason.CampaignHasExpired:
						return I18n.Dashboard.Get("campaignHasExpired");
					case ExtendTrialFailureReason.AnotherVoucherAlreadyInUse:
						return I18n.Dashboard.Get("anotherVoucherAlreadyInUse");
					case ExtendTrialFailureReason.SubscriptionNotInTrial:
						return I18n.Dashboard.Get("subscriptionNotInTrial");
					case ExtendTrialFailureReason.GeneralError:
						return I18n.Dashboard.Get("extendedTrialDialogErrorMessage");
				}
			}

			return I18n.Dashboard.Get("extendedTrialDialogErrorMessage");
		}
	}
}
