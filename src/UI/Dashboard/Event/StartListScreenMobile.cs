/*
 * Mobile start list screen that differs from the base only by building the mobile title view.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Event
{
    public class StartListScreenMobile : StartListScreenBase
    {
        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewMobile>(transform);
        }
    }
}
