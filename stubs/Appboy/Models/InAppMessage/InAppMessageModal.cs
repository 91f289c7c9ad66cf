// Stand-in for the Braze (Appboy) SDK's InAppMessageModal: an immersive (modal or full) in-app message; a button click is logged nowhere.
using System.Collections.Generic;

namespace Appboy.Models.InAppMessage
{
    public class InAppMessageModal : IInAppMessageImmersive
    {
        public string Message { get; set; }

        public string ImageURI { get; set; }

        public string Header { get; set; }

        public List<InAppMessageButton> Buttons { get; set; } = new List<InAppMessageButton>();

        public void LogButtonClicked(int buttonID)
        {
        }
    }
}
