/*
 * Carries the outcome of one subscription purchase and is created only through the four factory
 * methods, each setting a single field, so a result is a success, a deferral, a store failure or a
 * binding failure.
 */
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription.Store
{
    public class IapSubscriptionResult
    {
        public int SubscribedUserId { get; private set; }
        public bool PurchaseDeferred { get; private set; }
        public PurchaseFailureReason? PurchaseFailureReason { get; private set; }
        public BindingFailureReason? BindingFailureReason { get; private set; }

        /// <summary>
        /// A result counts as a success only with a positive user id, so CreateSuccess(0) reports
        /// failure.
        /// </summary>
        public bool Success => SubscribedUserId > 0;
        /// <summary>
        /// Comparing the nullable reason yields false when no purchase failure is set.
        /// </summary>
        public bool Cancelled => PurchaseFailureReason == UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled;

        public static IapSubscriptionResult CreateSuccess(int userId)
        {
            return new IapSubscriptionResult
            {
                SubscribedUserId = userId
            };
        }

        public static IapSubscriptionResult CreateDeferred()
        {
            return new IapSubscriptionResult
            {
                PurchaseDeferred = true
            };
        }

        public static IapSubscriptionResult CreateError(PurchaseFailureReason failReason)
        {
            return new IapSubscriptionResult
            {
                PurchaseFailureReason = failReason
            };
        }

        public static IapSubscriptionResult CreateError(BindingFailureReason failReason)
        {
            return new IapSubscriptionResult
            {
                BindingFailureReason = failReason
            };
        }
    }
}
