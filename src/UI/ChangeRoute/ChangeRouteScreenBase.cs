/*
 * Initialize reads controller, so it relies on Awake having added it. It wires the route list's
 * close, selection, search and load events to the screen and its controller, and hands the
 * controller the list's own controller. The waiting indicator is created after the list, targeted
 * at it and hidden at start; ShowWaitingIndicator and HideWaitingIndicator toggle it.
 * LayoutChildren stretches the list and its content across the whole screen.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.SelectRoute.Routes;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute
{
    /// <summary>
    /// The dashboard's route picker: the routes by category and by search; a chosen route becomes
    /// the dashboard's route and the screen closes. A waiting indicator shows while routes load.
    /// </summary>
    public abstract class ChangeRouteScreenBase : ScreenWithBackground
    {
        /// <summary>
        /// Upper-cased with the current culture's casing rules.
        /// </summary>
        public override string DisplayName => I18n.Dashboard.Get("changeRouteTitle").ToUpper();

        protected ChangeRouteScreenController controller;
        protected RoutesListView routeListView;
        private UIWaitingIndicatorView waitingIndicator;

        protected override void Awake()
        {
            base.Awake();
            controller = AddComponent<ChangeRouteScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            routeListView = Create<RoutesListView>(transform, "routeListView");
            routeListView.CloseButtonClicked = Close;
            // The list keeps no selection; each pick goes straight to controller.SelectRoute.
            routeListView.AllowsSelection = false;
            routeListView.RouteSelected = controller.SelectRoute;
            // Search and load start and finish events go to the controller, which can then drive
            // the waiting indicator.
            routeListView.Controller.SearchRoutesStarted = controller.OnSearchRoutesStarted;
            routeListView.Controller.SearchRoutesFinnished = controller.OnSearchRoutesFinished;
            routeListView.Controller.LoadRoutesStarted = controller.OnLoadRoutesStarted;
            routeListView.Controller.LoadRoutesFinished = controller.OnLoadRoutesFinished;
            controller.RouteListViewController = routeListView.Controller;

            // Created after the list, so as a later sibling it draws over it.
            waitingIndicator = Create<UIWaitingIndicatorView>(transform, "waitingIndicator");
            waitingIndicator.SetTarget(routeListView);
            waitingIndicator.Hide();
        }

        public void ShowWaitingIndicator()
        {
            waitingIndicator.Show();
        }

        public void HideWaitingIndicator()
        {
            waitingIndicator.Hide();
        }

        /// <summary>
        /// No-op by default; the desktop subclass rebuilds keyboard and controller navigation here.
        /// </summary>
        public virtual void ResetNavigation()
        {
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            routeListView.Size = new Vector2(Width, Height);
            // Content is widened separately; resizing the list does not set its width here.
            routeListView.Content.Width = Width;
            routeListView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
        }
    }
}
