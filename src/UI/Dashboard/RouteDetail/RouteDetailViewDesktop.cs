using PeldaRia.Configurations;
using PeldaRia.UI.Util;
using Sydenor.UI.Common.Route;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteDetailViewDesktop : RouteDetailRegularView
    {
        protected override void Initialize()
        {
            base.Initialize();

            SelectRouteButton = CreateSelectRouteButton("SelectRouteButton", transform, I18n.Dashboard.Get("changeRouteButton"));

            // The watch button is never created on iOS or for the Lorvavo build, so layout code
            // must allow it to be null.
            if (!BuildConfig.GetInstance().IsIOs && !BuildConfig.GetInstance().IsLorvavoApp)
            {
                WatchButton = CreateWatchButton("WatchButton", routeVideo.transform);
            }
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The change-route button sits centred 10 units below this view, outside its bounds.
            SelectRouteButton.CenterX = Width * 0.5f;
            SelectRouteButton.Top = Height + 10;
        }
    }
}
