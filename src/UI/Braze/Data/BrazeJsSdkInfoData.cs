/*
 * Status payload the JS SDK sends with "js-sdk-initialized"; SdkReady alone decides whether the
 * adapter becomes Ready or InitializationFailed.
 */
using System.Runtime.Serialization;

namespace Sydenor.UI.Braze.Data {
    public class BrazeJsSdkInfoData {
        [DataMember(Name = "sdkReady")]
        public bool SdkReady;

        [DataMember(Name = "pushNotificationSupported")]
        public bool PushNotificationSupported;

        [DataMember(Name = "inAppMessagedSubscriptionId")]
        public string InAppMessagedSubscriptionId;
    }
}
