/*
 * Converts platform, purchase-failure and binding-failure enums into the fixed strings sent as
 * analytic values, and builds the app name reported with events. Unity's RuntimePlatform is first
 * narrowed to AnalyticAppType, whose label is then joined to a constant prefix. Editor and player
 * builds of one OS share a label.
 */
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.User.Subscription.Store;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public static class AnalyticsExtension
    {

        /// <summary>
        /// Prefix of every value from ToAppAnalyticValue; changing it renames the app in every app
        /// name produced here.
        /// </summary>
        private const string AnalyticAppName = "SYDENOR-AR";

        public static string ToAnalyticValue(this AnalyticAppType value)
        {
            switch (value)
            {
                case AnalyticAppType.Ios: return "iOS";
                case AnalyticAppType.Tvos: return "tvOS";
                case AnalyticAppType.Osx: return "OSX";
                case AnalyticAppType.Android: return "Android";
                case AnalyticAppType.Desktop: return "Desktop";
                // Values outside the five named cases, including Unknown itself, report "Unknown".
                default: return "Unknown";
            }
        }
        
        public static string ToAnalyticValue(this PurchaseFailureReason value)
        {
            switch (value)
            {
                case PurchaseFailureReason.PurchasingUnavailable:             return "purchasing_unavailable";
                case PurchaseFailureReason.ExistingPurchasePending:           return "existing_purchase_pending";
                case PurchaseFailureReason.ProductUnavailable:                return "product_unavailable";
                case PurchaseFailureReason.SignatureInvalid:                  return "signature_invalid";
                case PurchaseFailureReason.UserCancelled:                     return "user_cancelled";
                case PurchaseFailureReason.PaymentDeclined:                   return "payment_declined";
                case PurchaseFailureReason.DuplicateTransaction:              return "duplicate_transaction";
                case PurchaseFailureReason.Unknown:                           return "unknown";
                // Reasons without a mapping fall back to the lower-cased enum name. ToLower adds
                // no underscores, so a multiword name comes out run together rather than in the
                // snake_case used above.
                default:                                                      return value.ToString().ToLower();
            }
        }
        
        public static string ToAnalyticValue(this BindingFailureReason value)
        {
            switch (value)
            {
                case BindingFailureReason.Unspecified: return "unspecified";
                case BindingFailureReason.SubscriptionExpired: return "subscription_expired";
                case BindingFailureReason.ReceiptIsEmpty: return "receipt_is_empty";
                case BindingFailureReason.DeviceIgnored: return "device_ignored";
                case BindingFailureReason.UserHasSubscription: return "user_has_subscription";
                case BindingFailureReason.SubscriptionVerificationFailed: return "subscription_verification_failed";
                case BindingFailureReason.SubscriptionVerificationFailed2: return "subscription_verification_failed_2";
                // Unmapped binding reasons likewise use the lower-cased enum name with no
                // underscores.
                default: return value.ToString().ToLower();
            }
        }

        /// <summary>
        /// Builds the app name from the fixed prefix and the platform label, e.g. IPhonePlayer
        /// gives "SYDENOR-AR_iOS".
        /// </summary>
        public static string ToAppAnalyticValue(this RuntimePlatform platform)
        {
            var versionPlatform = platform.ToAnalyticAppType();
            return $"{AnalyticAppName}_{versionPlatform.ToAnalyticValue()}";
        }

        /// <summary>
        /// Editor and player builds of Windows and macOS map to the same type, so editor data is
        /// labelled like a desktop build. Any platform not listed, such as LinuxPlayer or
        /// WebGLPlayer, becomes Unknown; for example, WindowsEditor gives "SYDENOR-AR_Desktop"
        /// while LinuxPlayer gives "SYDENOR-AR_Unknown".
        /// </summary>
        public static AnalyticAppType ToAnalyticAppType(this RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return AnalyticAppType.Desktop;
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return AnalyticAppType.Osx;
                case RuntimePlatform.Android:
                    return AnalyticAppType.Android;
                case RuntimePlatform.IPhonePlayer:
                    return AnalyticAppType.Ios;
                case RuntimePlatform.tvOS:
                    return AnalyticAppType.Tvos;
                default:
                    return AnalyticAppType.Unknown;
            }
        }
    }
}
