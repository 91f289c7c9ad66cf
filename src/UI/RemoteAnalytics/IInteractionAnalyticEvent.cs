using System;
using System.Threading.Tasks;

namespace Sydenor.UI.RemoteAnalytics
{
    /// <summary>
    /// Builder of the interaction event that a button or list of the UI sends.
    /// </summary>
    public interface IInteractionAnalyticEvent
    {
        IInteractionAnalyticEvent WithUid(string uid);

        IInteractionAnalyticEvent WithInteractionId(string interactionId);

        IInteractionAnalyticEvent WithButton(string interactiveId);

        IInteractionAnalyticEvent WithDisplayViewName(string displayViewName);

        IInteractionAnalyticEvent WithCurrentPageFnc(Func<object> currentPageFnc);

        IInteractionAnalyticEvent WithContent(Func<object> currentContentFnc);

        IInteractionAnalyticEvent WithContent(string contentId);

        Task SendAsync();
    }
}
