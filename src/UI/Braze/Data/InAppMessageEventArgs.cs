/*
 * Event arguments carrying one InAppMessageData for the InAppMessageReceived events.
 */
using System;

namespace Sydenor.UI.Braze.Data {
    public class InAppMessageEventArgs : EventArgs {
        public InAppMessageData Message { get; }

        public InAppMessageEventArgs(InAppMessageData data) {
            Message = data;
        }
    }
}
