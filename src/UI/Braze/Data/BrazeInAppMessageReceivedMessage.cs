/*
 * Carries a single InAppMessageData as a read-only message object.
 */
namespace Sydenor.UI.Braze.Data {
    public class BrazeInAppMessageReceivedMessage {
        public InAppMessageData Message { get; }

        public BrazeInAppMessageReceivedMessage(InAppMessageData message) {
            Message = message;
        }


    }
}
