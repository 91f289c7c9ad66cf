/*
 * Pins the order in which the subscription helper picks a limited-access reason. A null
 * subscription counts as an expired trial. After that come a stale server snapshot (Offline), a
 * device that is not allowed, email verification, and finally trial or paid time counted down from
 * the last server update. Access builds a subscription from plain numbers, so each case fits on
 * one line.
 */
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using Xunit;

namespace Sydenor.Tests.Backend.User
{
    public class UserSubscriptionRulesTests
    {
        [Fact]
        public void AccessFollowsTheOfflineDeviceTrialAndSubscriptionRulesInOrder()
        {
            Assert.Equal(LimitedAccessType.TrialExpired, UserSubscriptionHelper.GetLimitedAccessType(null));
            // A snapshot 15 days old gives Offline even though the Standard subscription still has
            // time left.
            Assert.Equal(LimitedAccessType.Offline, Access(UserSubscriptionType.Standard, 3600, UserTrialType.FirstRide, 0, agedSeconds: 15 * 86400));
            // A disallowed device is checked before the subscription's own time.
            Assert.Equal(LimitedAccessType.DeviceNotAllowed, Access(UserSubscriptionType.Standard, 3600, UserTrialType.FirstRide, 0, deviceAllowed: false));
            Assert.Equal(LimitedAccessType.VerifyEmail, Access(UserSubscriptionType.None, 0, UserTrialType.VerifyEmail, 0));
            Assert.Equal(LimitedAccessType.None, Access(UserSubscriptionType.None, 0, UserTrialType.FirstRide, 0));
            // Trial and subscription time count down from the server's snapshot.
            Assert.Equal(LimitedAccessType.None, Access(UserSubscriptionType.None, 0, UserTrialType.Trial, 3600, agedSeconds: 1000));
            // A 3600 s trial seen 1000 s ago still has 2600 s left. Seen 4000 s ago, 3600 − 4000
            // is below zero, so it has expired.
            Assert.Equal(LimitedAccessType.TrialExpired, Access(UserSubscriptionType.None, 0, UserTrialType.TrialDevice, 3600, agedSeconds: 4000));
            Assert.Equal(LimitedAccessType.None, Access(UserSubscriptionType.Premium, 3600, UserTrialType.Expired, 0, agedSeconds: 1000));
            // The same countdown applies to paid time: Premium with 1000 s gone is fine, Standard
            // with 4000 s gone is SubscriptionExpired.
            Assert.Equal(LimitedAccessType.SubscriptionExpired, Access(UserSubscriptionType.Standard, 3600, UserTrialType.Expired, 0, agedSeconds: 4000));
            // With no time left, a pending subscription still gives full access.
            Assert.Equal(LimitedAccessType.None, Access(UserSubscriptionType.Standard, 0, UserTrialType.Expired, 0, pending: true));
            // Without a server snapshot nothing is counted down.
            Assert.Equal(LimitedAccessType.None, Access(UserSubscriptionType.Standard, 1, UserTrialType.None, 0, agedSeconds: 0));
            // With no type and trial None, the result is TrialExpired even though trial time is
            // given.
            Assert.Equal(LimitedAccessType.TrialExpired, Access(UserSubscriptionType.None, 0, UserTrialType.None, 3600));
        }

        /// <summary>
        /// agedSeconds: how long ago the server's snapshot was taken; 0 for none yet.
        /// </summary>
        private static LimitedAccessType Access(UserSubscriptionType type, int remaining, UserTrialType trial, int trialRemaining,
            double agedSeconds = 1, bool deviceAllowed = true, bool pending = false)
        {
            // LastServerUpdate is a Unix time in seconds: 0 marks no snapshot, otherwise it is now
            // minus agedSeconds, so the default of 1 means a fresh snapshot.
            var subscription = new UserSubscriptionData
            {
                Type = type,
                RemainingTime = remaining,
                PendingSubscription = pending,
                DeviceAllowed = deviceAllowed,
                LastServerUpdate = agedSeconds == 0 ? 0 : DateTimeUtils.UnixTime - agedSeconds
            };
            // Trial is filled in place after the initializer rather than replaced.
            subscription.Trial.Type = trial;
            subscription.Trial.RemainingTime = trialRemaining;
            return UserSubscriptionHelper.GetLimitedAccessType(subscription);
        }
    }
}
