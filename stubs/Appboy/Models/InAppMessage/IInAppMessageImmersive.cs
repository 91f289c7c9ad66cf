// Stand-in for the Braze (Appboy) SDK's IInAppMessageImmersive: a full or modal in-app message, with a header and buttons.
using System.Collections.Generic;

namespace Appboy.Models.InAppMessage
{
    public interface IInAppMessageImmersive : IInAppMessage
    {
        string Header { get; }

        List<InAppMessageButton> Buttons { get; }

        void LogButtonClicked(int buttonID);
    }
}
