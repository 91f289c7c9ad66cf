/*
 * Builds one in-app subscription purchase event through fluent setters that write named parameters
 * into a single collector, created at construction. SendAsync publishes only after the purchased
 * flag has been set, so callers can call it unconditionally at the end of a purchase flow. The
 * public constants are the parameter keys.
 */
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.User.Subscription.Store;
using System;
using System.Threading.Tasks;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.AnalyticsNew {
    public class InAppSubscriptionPurchaseAnalytics {
        private const string EventName = "in_app_subscription_purchase_event";
        public const string SubscriptionPurchased = "subscription_purchased";
        public const string PurchaseDeferred = "purchase_deferred";
        public const string PurchaseFailureReason = "purchase_failure_reason";
        public const string BindingFailureReason = "binding_failure_reason";

        private readonly IAnalyticEventDataCollector eventDataCollector;

        public InAppSubscriptionPurchaseAnalytics(IAnalyticEventManager analyticEventManager) {
            // A null manager throws ArgumentNullException. A manager that returns a null collector
            // ends in the same exception, named after the manager.
            eventDataCollector = analyticEventManager?.CreateEventDataCollector(EventName) ?? throw new ArgumentNullException(nameof(analyticEventManager));
        }

        /// <summary>
        /// This is the parameter SendAsync checks for before publishing. Setting it to either true
        /// or false enables sending.
        /// </summary>
        public InAppSubscriptionPurchaseAnalytics WithSubscriptionPurchased(bool subscriptionPurchased) {
            eventDataCollector.WithParameterValue(SubscriptionPurchased, subscriptionPurchased);
            return this;
        }

        public InAppSubscriptionPurchaseAnalytics WithPurchaseFailureReason(PurchaseFailureReason? reason) {
            // A null reason is written with a null value instead of a mapped string.
            eventDataCollector.WithParameterValue(PurchaseFailureReason, reason?.ToAnalyticValue());
            return this;
        }

        public InAppSubscriptionPurchaseAnalytics WithBindingFailureReason(BindingFailureReason? reason) {
            eventDataCollector.WithParameterValue(BindingFailureReason, reason?.ToAnalyticValue());
            return this;
        }

        public InAppSubscriptionPurchaseAnalytics WithPurchaseDeferred(bool purchaseDeferred) {
            eventDataCollector.WithParameterValue(PurchaseDeferred, purchaseDeferred);
            return this;
        }

        /// <summary>
        /// If the purchased parameter was never set, nothing is sent and the task simply completes.
        /// </summary>
        public async Task SendAsync() {
            // only send once the purchase result has been set
            if (eventDataCollector.ContainParams(SubscriptionPurchased)) {
                await eventDataCollector.SendAsync();
            }
        }
    }
}
