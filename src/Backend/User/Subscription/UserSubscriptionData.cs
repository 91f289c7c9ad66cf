/*
 * Holds a user's parsed subscription state, when the server last refreshed it, and nested trial
 * data.
 */
using System;

namespace Sydenor.Backend.User.Subscription
{
    [Serializable]
    public class UserSubscriptionData
    {
        public UserSubscriptionType Type;
        public int RemainingTime;
        public bool PendingSubscription;

        public double LastServerUpdate;
        public bool DeviceAllowed = true;
        public UserTrialData Trial = new UserTrialData();
    }
}
