/*
 * Sits between the route list and its screen. Start triggers the first route load. Picking a route
 * publishes a RouteSelectedMessage for the workout context and closes the screen. Search and load
 * progress are tracked by two separate flags, so the activity indicator stays visible until both
 * are done. After either operation finishes, the screen's navigation is reset.
 */
using Caliburn.Micro;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.SelectRoute.Routes;

namespace Sydenor.UI.Workout.SelectRoute
{
    public class SelectRouteScreenController : BaseScreenController
    {
        public RoutesListViewController RouteListViewController { get; set; }

        private SelectRouteScreenBase screen;

        private bool isSearchingRoutes;
        private bool isLoadingRoutes;

        protected override void Awake()
        {
            base.Awake();

            screen = this.GetScreen<SelectRouteScreenBase>();
        }

        protected override void Start()
        {
            base.Start();

            // Depends on RouteListViewController, which the screen's Initialize assigns.
            LoadRoutes();
        }

        public void LoadRoutes()
        {
            RouteListViewController.LoadRoutes();
        }

        public void SelectRoute(RouteInfoData route)
        {
            // Carries the route id, the route data and the sport profile held by the base
            // controller, marked as a workout-route selection. The screen is closed only after the
            // message has been published.
            messenger.PublishOnUIThread(new RouteSelectedMessage(route.Id, SelectedSportProfile, route, RouteSelectionContext.WorkoutRoute));

            screen.Close();
        }

        public void OnSearchRoutesStarted()
        {
            isSearchingRoutes = true;
            CheckLoadingIndicator();
        }

        public void OnSearchRoutesFinished()
        {
            isSearchingRoutes = false;
            CheckLoadingIndicator();
            // New results change which cards exist, so any focus navigation built over the old
            // cards has to be rebuilt.
            screen.ResetNavigation();
        }

        public void OnLoadRoutesStarted()
        {
            isLoadingRoutes = true;
            CheckLoadingIndicator();
        }

        public void OnLoadRoutesFinished()
        {
            isLoadingRoutes = false;
            CheckLoadingIndicator();
            screen.ResetNavigation();
        }

        /// <summary>
        /// Either flag keeps the indicator up. If a search and a load overlap and the search ends
        /// first, the indicator is still shown until the load also ends.
        /// </summary>
        private void CheckLoadingIndicator()
        {
            if (isSearchingRoutes || isLoadingRoutes)
            {
                screen.ShowActivityIndicator();
            }
            else
            {
                screen.HideActivityIndicator();
            }
        }
    }
}
