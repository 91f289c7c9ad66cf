/*
 * Runs the route-change screen. On Start it asks the routes list controller to load. The list's
 * search and load callbacks set two flags that together drive one waiting indicator. Choosing a
 * route publishes a selection message on the UI thread, tagged as the dashboard route, and then
 * closes the screen.
 */
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.SelectRoute.Routes;

namespace Sydenor.UI.ChangeRoute
{
    /// <summary>
    /// Loads the routes when the screen starts and publishes the chosen one as the dashboard's
    /// route. Search and load are tracked apart, so the waiting indicator stays until both end.
    /// </summary>
    public class ChangeRouteScreenController : BaseScreenController
    {
        /// <summary>
        /// Must be assigned before Start runs, because Start calls LoadRoutes on it without a null
        /// check.
        /// </summary>
        public RoutesListViewController RouteListViewController { get; set; }

        private ChangeRouteScreenBase screen;

        /// <summary>
        /// Search and load get separate flags so that a search ending while a load still runs keeps
        /// the indicator shown, because CheckWaitingIndicator looks at both.
        /// </summary>
        private bool isSearchingRoutes;
        private bool isLoadingRoutes;

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("change_route");
            // Cached in Awake because every callback below goes through it to show or hide the
            // indicator and to reset navigation.
            screen = GetScreen<ChangeRouteScreenBase>();
        }

        protected override void Start()
        {
            base.Start();
            RouteListViewController.LoadRoutes();
        }

        public void SelectRoute(RouteInfoData route)
        {
            // The route id, the current sport profile and the route itself go in one message, and
            // the screen closes only after that message is published.
            messenger.PublishOnUIThread(new RouteSelectedMessage(route.Id, SelectedSportProfile, route, RouteSelectionContext.DashboardRoute));
            screen.Close();
        }

        public void OnSearchRoutesStarted()
        {
            isSearchingRoutes = true;
            CheckWaitingIndicator();
        }

        public void OnSearchRoutesFinished()
        {
            isSearchingRoutes = false;
            CheckWaitingIndicator();
            // Rebuilds navigation after the results change, so focus is not left on a card that is
            // no longer shown.
            screen.ResetNavigation();
        }

        public void OnLoadRoutesStarted()
        {
            isLoadingRoutes = true;
            CheckWaitingIndicator();
        }

        public void OnLoadRoutesFinished()
        {
            isLoadingRoutes = false;
            CheckWaitingIndicator();
            screen.ResetNavigation();
        }

        private void CheckWaitingIndicator()
        {
            if (isSearchingRoutes || isLoadingRoutes)
            {
                screen.ShowWaitingIndicator();
            }
            else
            {
                screen.HideWaitingIndicator();
            }
        }
    }
}
