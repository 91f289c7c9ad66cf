/*
 * Trial version of the route detail controller. It offers lookups for routes, the unit system and
 * the user's selected route for the current sport profile. It reports route choices through
 * SetRouteAction and OnCustomRouteSelected instead of loading details. When detail data arrives,
 * it shows only the route summary and asks for a new layout.
 */
using System;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Caliburn.Micro;
using Sydenor.Backend.User.Settings;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteDetailViewTrialController : RouteDetailViewController
    {
        public Action<RouteInfoData> SetRouteAction { private get; set; }
        public Action<RouteInfoData> OnCustomRouteSelected { private get; set; }

        private RouteManager routeManager;
        private IUserManager userManager;

        protected override void Awake()
        {
            base.Awake();

            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
        }

        public RouteInfoData GetRoute(int routeId)
        {
            return routeManager.GetRouteInfo(routeId);
        }

        public UnitSystem GetUnitSystem()
        {
            return userManager.GetUser().UnitSystem;
        }

        public bool HasUserSelectedRoute()
        {
            // A selected id of zero or less counts as no selection.
            return GetSelectedRouteID() > 0;
        }

        public int GetSelectedRouteID()
        {
            var userSettingsData = userManager.GetSettings();
            // The selected route is stored per sport profile, and the profile now active is the
            // one read.
            return userSettingsData.GetSelectedRouteId(userSettingsData.SelectedSportProfile);
        }

        public RouteInfoData GetSelectedRoute()
        {
            return routeManager.GetRouteInfo(GetSelectedRouteID());
        }

        public void SetTrialCustomRoute(RouteInfoData routeInfo)
        {
            // Only forwards the route to the listener. Nothing is stored here.
            OnCustomRouteSelected?.Invoke(routeInfo);
        }

        public void SetRoute(int routeId)
        {
            // Choosing the route that is already stored neither looks it up again nor notifies the
            // listener.
            if (routeInfo != null && routeInfo.Id == routeId)
            {
                return;
            }

            routeInfo = routeManager.GetRouteInfo(routeId);

            SetRouteAction?.Invoke(routeInfo);
        }

        public override void SetDetailData(RouteDetailData routeDetail, UnitSystem unitSystem)
        {
            view.SetWaitingIndicator(false);
            
            if (routeDetail == null)
            {
                return;
            }
            
            routeInfo = routeDetail.RouteInfo;
            // Unlike the parent class, this passes the route summary rather than the full detail.
            // It then flags the view for layout so the changed content is reflowed.
            view.UpdateView(routeInfo, unitSystem);
            view.NeedsLayoutChildren = true;
        }
    }
}
