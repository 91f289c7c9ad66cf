/*
 * Feeds the recommended routes view. On Start, and on each RecommendedRoutesRefreshedMessage, it
 * fetches recommendations from the route manager. It drops the Unknown, Featured and Friend
 * reasons and passes the rest to the view on the same object. It also answers progress lookups for
 * the cards and turns a route click into a RouteSelectedMessage for the active sport profile.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public class RecommendedRoutesViewController : ViewController, IHandle<RecommendedRoutesRefreshedMessage>
    {
        /// <summary>
        /// Read from the current user on each access, so every card build uses the user's unit
        /// system at that moment.
        /// </summary>
        public UnitSystem UnitSystem => userManager.GetUser().UnitSystem;

        private RouteManager routeManager;
        private IUserManager userManager;

        private RecommendedRoutesViewBase view = null;
        
        protected override void Awake()
        {
            base.Awake();
            
            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
        }

        protected override void Start()
        {
            base.Start();
            
            view = GetComponent<RecommendedRoutesViewBase>();

            SetRecommendedRoutes();
        }

        public void RouteSelected(int routeId) => messenger.PublishOnUIThread( new RouteSelectedMessage( routeId, routeManager.ActiveSportProfile, null, RouteSelectionContext.DashboardRoute ) );

        private void SetRecommendedRoutes()
        {
            var recommendedRoutes = routeManager.GetRecommended()
                                                .Where( r => r.Reason != RecommendationType.Unknown &&
                                                             r.Reason != RecommendationType.Featured &&
                                                             r.Reason != RecommendationType.Friend )
                                                .ToList();
  
            view.SetRecommendedRoutes( recommendedRoutes );
        }

        public void Handle( RecommendedRoutesRefreshedMessage message )
        {
            // Messages received after destruction are ignored, so the view is not rebuilt once
            // this object is gone.
            if( IsDestroyed )
                return;

            SetRecommendedRoutes();
        }

        public float GetRouteProgress(int routeId)
        {
            return routeManager.GetRouteProgress(routeManager.GetRouteInfo(routeId));
        }
    }
}
