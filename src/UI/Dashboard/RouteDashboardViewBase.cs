/*
 * Abstract base for the route dashboard panel. It creates the start button, adds its
 * RouteDashboardViewController in Awake, and leaves creation of the route detail and challenges
 * views to subclasses. UpdateView rebuilds the route detail view and shows challenges, upcoming
 * events and recommended routes only for the cycling profile. Route detail and challenges are
 * refreshed by destroying and recreating the child view. Layout keeps the start button at bottom
 * centre and moves it left of the dashboard screen's switch holder when the workout button is
 * active.
 */
using System;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common.Route;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.Enums;
using Sydenor.UI.Dashboard.RecommendedRoutes;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.UpcomingEvents;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard
{
    public abstract class RouteDashboardViewBase : UIView
    {
        public RouteDetailViewBase RouteDetailView { get; protected set; }
        public ChallengesViewBase ChallengesView { get; protected set; }
        protected RecommendedRoutesViewBase RecommendedRoutesView { get; set; }
        public UpcomingEventsViewBase UpcomingEventsView { get; protected set; }

        public UIButton StartButton { get; protected set; }
        public RouteDashboardViewController Controller { get; private set; }

        public const int RaceModeIndex = 1;

        protected override void Awake()
        {
            base.Awake();

            Controller = AddComponent<RouteDashboardViewController>();

            // Sent from Awake, so each created dashboard view reports one display event.
            this.GetAnalytics().GetElementDisplayEvent("RouteDashboardView").SendAsync();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The panel itself does not receive pointer raycasts.
            RaycastTarget = false;

            StartButton = ButtonFactory.CreateGreen(transform, I18n.Dashboard.Get("startButton"));
            StartButton.MinWidth = 200;
            StartButton.MaxWidth = 400;
            StartButton.LeftInset = 35;
            StartButton.RightInset = 35;
            StartButton.name = nameof(StartButton);
        }

        protected abstract void CreateRouteDetailView();

        protected virtual void CreateUpcomingEventsView()
        {
            // The base creates a plain upcoming events view, and subclasses may resize it after
            // this call.
            UpcomingEventsView = UIRect.Create<UpcomingEventsViewBase>(transform);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Creates the trial variant of the route detail view and wires it both ways: the trial
        /// view's route action calls Controller.SetRoute, and the controller receives the detail
        /// view's controller.
        /// </summary>
        protected void CreateRouteDetailTrialView(Transform parent)
        {
            var routeDetailView = UIRect.Create<RouteDetailTrialView>(parent);
            RouteDetailView = routeDetailView;
            RouteDetailView.Size = new Vector2(447, 278);

            routeDetailView.TrialController.SetRouteAction = Controller.SetRoute;
            Controller.RouteDetailController = RouteDetailView.Controller;
            routeDetailView.SetDisplayedRoutes(RouteSelectionType.TrialShort);
        }

        protected abstract void CreateChallengesView();

        /// <summary>
        /// ChallengesView, UpcomingEventsView and RecommendedRoutesView must exist before this
        /// runs. Any profile other than cycling or running throws.
        /// </summary>
        public virtual void UpdateView()
        {
            // Recreating the detail view runs the subclass creation logic again with the current
            // profile and trial state.
            UpdateRouteDetailView();

            switch (Controller.CurrentSportProfile)
            {
                case Backend.User.Settings.SportProfile.Cycling:
                    ChallengesView.Active = true;
                    UpcomingEventsView.Active = true;
                    UpdateUpcomingEventsView();
                    RecommendedRoutesView.Active = true;
                    break;
                case Backend.User.Settings.SportProfile.Running:
                    ChallengesView.Active = false;
                    UpcomingEventsView.Active = false;
                    RecommendedRoutesView.Active = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(Controller.CurrentSportProfile));
            }
            
            NeedsLayoutChildren = true;
        }

        public virtual void RefreshView()
        {
            // A failing refresh is logged as a warning and does not propagate to the caller.
            try
            {
                RouteDetailView.RefreshView();    
                if (RecommendedRoutesView != null)
                    RecommendedRoutesView.RefreshView();
            }
            catch (Exception exception)
            {
                log.Warn(exception, "RouteDashboardView refresh has failed");
            }
        }

        public void RefreshChallengeView()
        {
            // Destroy is deferred, so the old challenges object lingers until the end of the frame
            // next to the new one.
            Destroy(ChallengesView.gameObject);
            CreateChallengesView();
        }

        private void UpdateRouteDetailView()
        {
            Destroy(RouteDetailView.gameObject);
            CreateRouteDetailView();
        }

        private void UpdateUpcomingEventsView()
        {
            UpcomingEventsView.ReloadData();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            StartButton.SetPreferredWidth();
            StartButton.Layout(0.5f, 1.0f, 0.5f, 1.0f, 0, 0, 0, 10);
            
            // Unity's bool conversion treats both a missing and a destroyed screen as false.
            DashboardScreenBase dashBoardScreen = GetComponentInParent<DashboardScreenBase>();
            // For example, with the switch holder's left edge at 500, a button whose right edge is
            // at 490 is moved to 480, which keeps a 20-unit gap.
            if (dashBoardScreen && dashBoardScreen.WorkoutButton && dashBoardScreen.WorkoutButton.Active &&
                this.StartButton.Right > dashBoardScreen.WorkoutsEventsRouteSwitchHolder.Left - 20)
            {
                this.StartButton.Right = dashBoardScreen.WorkoutsEventsRouteSwitchHolder.Left - 20;
            }
        }

        public void SetRouteDetailWaitingIndicator(bool waiting)
        {
            RouteDetailView.SetWaitingIndicator(waiting);
        }
    }
}
