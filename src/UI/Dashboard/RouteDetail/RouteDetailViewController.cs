/*
 * Shows a route in the dashboard detail panel in two stages. SetInfoData shows the route summary
 * and turns the waiting indicator on. SetDetailData turns the indicator off and shows the full
 * details. The base class calls UpdateVideoDownload on a repeating timer to refresh the download
 * status and progress. Deep-link messages can also select a route through the same SetInfoData
 * path.
 */
using Caliburn.Micro;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteDetailViewController : RouteDetailViewControllerBase, IHandle<BaseSydenorDeepLinkMessage>
    {
        private RouteManager routeManager;
        private IUserManager userManager;

        protected override void Awake()
        {
            base.Awake();

            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
        }

        public override void SetInfoData(RouteInfoData newRouteInfo, PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            // A null summary is ignored, so the view and the current route stay as they were.
            if (newRouteInfo == null)
            {
                return;
            }
            
            // Selecting a different route first clears the detail section so stale details are not
            // shown while new ones load.
            if (newRouteInfo.Id != routeInfo?.Id)
            {
                // The cast picks the detail overload of UpdateView, so the old details are cleared
                // rather than the summary.
                view.UpdateView((RouteDetailData)null, unitSystem);
            }

            routeInfo = newRouteInfo;

            // The indicator stays on until SetDetailData runs, and that method turns it off even
            // when the detail is null.
            view.SetWaitingIndicator(true);
            view.UpdateView(newRouteInfo, unitSystem);
        }

        public override void SetDetailData(RouteDetailData routeDetail, PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            // The indicator is turned off before the null check, so a null detail still stops the
            // spinner.
            view.SetWaitingIndicator(false);

            if (routeDetail == null)
            {
                return;
            }

            // The summary inside the detail replaces the stored one, so later video calls use the
            // id from the detail.
            routeInfo = routeDetail.RouteInfo;
            view.UpdateView(routeDetail, unitSystem);
        }

        protected override void UpdateVideoDownload()
        {
            view.UpdateDownloadStatus(GetVideoDownloadStatus());
            view.UpdateDownloadProgress((float)GetVideoDownloadProgress().Value);
        }

        void IHandle<BaseSydenorDeepLinkMessage>.Handle(BaseSydenorDeepLinkMessage message)
        {
            // Every other deep-link message type is ignored.
            if (!(message is SetRouteCategoryDeepLinkMessage categoryMessage))
                return;
            RouteInfoData route = this.routeManager.GetRouteInfo(categoryMessage.CategoryId);
            // The category id from the message is used as the route id, and the unit system comes
            // from the current user.
            this.SetInfoData(route, this.userManager.GetUser().UnitSystem);
        }
    }
}
