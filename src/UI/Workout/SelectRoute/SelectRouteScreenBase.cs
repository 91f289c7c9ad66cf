/*
 * Shows a screen for picking a workout route, with a RoutesListView filling the space under the
 * top bar. Awake adds a SelectRouteScreenController, and Initialize relies on it to route the
 * list's selection, search and load callbacks to that controller. It then gives the controller the
 * list's own controller so it can start loading. Subclasses can override ResetNavigation, which
 * the controller calls after every search or load finishes.
 */
using System;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.SelectRoute.Routes;
using PeldaRia.UI;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Workout.SelectRoute
{
    public class SelectRouteScreenBase : BaseWorkoutScreen
    {
        public override string DisplayName => I18n.Workout.Get("workoutsSelectRouteLabel").ToUpper();

        protected SelectRouteScreenController controller;
        protected RoutesListView routeListView;

        public Action<RouteInfoData> RouteSelected;

        protected override void Awake()
        {
            base.Awake();

            // Initialize reads this field to wire the list callbacks, so it has to be set here
            // first.
            controller = this.AddComponent<SelectRouteScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            routeListView = Create<RoutesListView>(transform, "routeListView");
            routeListView.CloseButtonClicked = Close;
            // Tapping a card still raises RouteSelected, which goes to controller.SelectRoute,
            // even though the list keeps no selection of its own.
            routeListView.AllowsSelection = false;
            routeListView.RouteSelected = controller.SelectRoute;
            routeListView.Controller.SearchRoutesStarted = controller.OnSearchRoutesStarted;
            routeListView.Controller.SearchRoutesFinnished = controller.OnSearchRoutesFinished;
            routeListView.Controller.LoadRoutesStarted = controller.OnLoadRoutesStarted;
            routeListView.Controller.LoadRoutesFinished = controller.OnLoadRoutesFinished;

            Destroy(routeListView.VerticalScrollBar.gameObject);

            // The controller's Start calls LoadRoutes on this reference, so this assignment has to
            // happen before that.
            controller.RouteListViewController = routeListView.Controller;
        }

        /// <summary>
        /// Does nothing here; it is a hook that runs after each search or load finishes, and the
        /// desktop subclass uses it to rebuild focus navigation.
        /// </summary>
        public virtual void ResetNavigation()
        {

        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The list takes the full width and only the height left below the top bar; with
            // Height 1080 and topBar.Bottom 200 it gets 880.
            routeListView.Size = new UnityEngine.Vector2(Width, Height - topBar.Bottom);
            routeListView.Content.Width = Width;
            routeListView.Layout(0.5f, 0, 0.5f, 0, 0, topBar.Bottom, 0, 0);
        }
    }
}
