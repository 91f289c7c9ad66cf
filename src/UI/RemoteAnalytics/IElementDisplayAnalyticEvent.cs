using System.Threading.Tasks;
using Sydenor.UI.RemoteAnalytics.Model;

namespace Sydenor.UI.RemoteAnalytics
{
    /// <summary>
    /// Builder of the event sent when a screen or view is displayed.
    /// </summary>
    public interface IElementDisplayAnalyticEvent
    {
        IElementDisplayAnalyticEvent WithElementName(string name);

        IElementDisplayAnalyticEvent WithElementType(AnalyticsComponentType ct);

        IElementDisplayAnalyticEvent WithParentScreen(string parentScreen);

        Task SendAsync();
    }
}
