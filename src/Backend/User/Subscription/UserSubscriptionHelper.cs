/*
 * Derives the user's access level from cached subscription data, counting the time since the last
 * server update against both the offline limit and the remaining trial and subscription time.
 * GetLimitedAccessType checks conditions in priority order, and GetLimitedAccessMessage maps the
 * result to a localized dashboard message.
 */
using System;
using UnityEngine;

namespace Sydenor.Backend.User.Subscription
{
    public static class UserSubscriptionHelper
	{
		/// <summary>
		/// Compared in seconds: 14 days is 1,209,600 seconds without a server update before access
		/// becomes Offline.
		/// </summary>
		private static readonly TimeSpan MaximumOfflineTime = TimeSpan.FromDays(14);

		/// <summary>
		/// The order sets the priority: missing data, offline too long, device not allowed, email
		/// verification, then an active trial or subscription, and an expired subscription outranks
		/// a plain trial expiry. VerifyEmail is caught before HasTrial, which would also return
		/// true for it. Trial must be non-null.
		/// </summary>
		public static LimitedAccessType GetLimitedAccessType(this UserSubscriptionData subscription)
		{
			if (subscription == null)
			{
				return LimitedAccessType.TrialExpired;
			}
			if (GetOfflineTime(subscription) > MaximumOfflineTime.TotalSeconds)
			{
				return LimitedAccessType.Offline;
			}
			if (!subscription.DeviceAllowed)
			{
				return LimitedAccessType.DeviceNotAllowed;
			}
			if (subscription.Trial.Type == UserTrialType.VerifyEmail)
			{
				return LimitedAccessType.VerifyEmail;
			}
			if (HasTrial(subscription))
			{
				return LimitedAccessType.None;
			}
			// expired is true only for a Standard or Premium subscription whose time has run out
			// and that is not pending, since a pending one returns true here.
			if (HasSubscription(subscription, out var expired))
			{
				return LimitedAccessType.None;
			}
			if (expired)
			{
				return LimitedAccessType.SubscriptionExpired;
			}
			return LimitedAccessType.TrialExpired;
		}

		public static string GetLimitedAccessMessage(LimitedAccessType limitedAccessType)
		{
			switch (limitedAccessType)
			{
			case LimitedAccessType.VerifyEmail:
				return I18n.Dashboard.Get("subscriptionLimitedAccessVerifyEmailMessage");
			case LimitedAccessType.TrialExpired:
			case LimitedAccessType.SubscriptionExpired:
				return I18n.Dashboard.Get("subscriptionLimitedAccessExpiredMessage");
			case LimitedAccessType.DeviceNotAllowed:
				return I18n.Dashboard.Get("subscriptionLimitedAccessDeviceNotAllowedMessage");
			case LimitedAccessType.Offline:
				return I18n.Dashboard.Get("subscriptionLimitedAccessOfflineMessage");
			default:
				return null;
			}
		}

		public static bool HasTrial(this UserSubscriptionData subscription)
		{
			return HasTrial(subscription, out _);
		}

		/// <summary>
		/// FirstRide and VerifyEmail count as active without a time check; Trial and TrialDevice
		/// are active while remaining time exceeds elapsed time, and other types return false with
		/// expired false.
		/// </summary>
		public static bool HasTrial(UserSubscriptionData subscription, out bool expired)
		{
			if (subscription == null)
			{
				expired = false;
				return false;
			}
			UserTrialData userTrialData = subscription.Trial;
			if (userTrialData.Type == UserTrialType.FirstRide || userTrialData.Type == UserTrialType.VerifyEmail)
			{
				expired = false;
				return true;
			}
			if (userTrialData.Type == UserTrialType.Trial || userTrialData.Type == UserTrialType.TrialDevice)
			{
				// Example: RemainingTime 3600 with an update 1000 seconds ago leaves 2600, so the
				// trial is active; an update 4000 seconds ago clamps to 0, so it is expired.
				return !(expired = GetRemainingTrialTime(subscription) <= 0.0);
			}
			expired = false;
			return false;
		}

		public static bool HasSubscription(this UserSubscriptionData subscription)
		{
			return HasSubscription(subscription, out _);
		}

		public static bool HasSubscription(UserSubscriptionData subscription, out bool expired)
		{
			if (subscription == null)
			{
				expired = false;
				return false;
			}
			if (subscription.Type == UserSubscriptionType.Standard || subscription.Type == UserSubscriptionType.Premium)
			{
				// A pending subscription stays active even when its time has run out, though
				// expired is still set to true.
				return !(expired = GetRemainingSubscriptionTime(subscription) <= 0.0) || subscription.PendingSubscription;
			}
			expired = false;
			return false;
		}

		private static double GetOfflineTime(UserSubscriptionData subscription)
		{
			return GetElapsedTimeSinceLastSubscritionUpdate(subscription);
		}

		public static double GetRemainingTrialTime(UserSubscriptionData subscription)
		{
			double elapsedTimeSinceLastSubscritionUpdate = GetElapsedTimeSinceLastSubscritionUpdate(subscription);
			return Math.Max(0.0, subscription.Trial.RemainingTime - elapsedTimeSinceLastSubscritionUpdate);
		}

		private static double GetRemainingSubscriptionTime(UserSubscriptionData subscription)
		{
			double elapsedTimeSinceLastSubscritionUpdate = GetElapsedTimeSinceLastSubscritionUpdate(subscription);
			return Math.Max(0.0, subscription.RemainingTime - elapsedTimeSinceLastSubscritionUpdate);
		}

		private static double GetElapsedTimeSinceLastSubscritionUpdate(UserSubscriptionData subscription)
		{
			// Data that was never synced, with an update time of zero or less, counts as no
			// elapsed time, so it is never offline and its remaining times are not reduced.
			if (subscription.LastServerUpdate <= 0.0)
			{
				return 0.0;
			}
			return Sydenor.Backend.Utils.DateTimeUtils.UnixTime - subscription.LastServerUpdate;
		}
	}
}
