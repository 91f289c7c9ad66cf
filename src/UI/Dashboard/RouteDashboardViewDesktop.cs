/*
 * Desktop route dashboard that takes the left half of its parent and builds all of its child
 * panels in Initialize, each 447 units wide. Users with a trial get the trial route detail view
 * unless the running profile is selected. The typed ChallengesView and RecommendedRoutesView
 * properties hide the base ones and cast the stored base values. Layout places each panel and
 * switches the offsets for route detail and recommended routes depending on the trial state and on
 * whether challenges are shown.
 */
namespace Sydenor.UI.Dashboard
{
	using Backend.User.Settings;
	using Sydenor.UI.Dashboard.Challenge;
	using Sydenor.UI.Dashboard.RecommendedRoutes;
	using Sydenor.UI.Dashboard.RouteDetail;
	using PeldaRia.UI;
	using UnityEngine;
	using UnityEngine.Events;

	public class RouteDashboardViewDesktop : RouteDashboardViewBase
    {
        public new ChallengesViewDesktop ChallengesView
        {
            // This class stores only ChallengesViewDesktop in the base property, so the cast
            // matches what CreateChallengesView assigns.
            get => (ChallengesViewDesktop)base.ChallengesView;
            protected set => base.ChallengesView = value;
        }

        public new RecommendedRoutesViewDesktop RecommendedRoutesView
        {
            get => (RecommendedRoutesViewDesktop)base.RecommendedRoutesView;
            protected set => base.RecommendedRoutesView = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            CreateRouteDetailView();
            CreateChallengesView();
            CreateUpcomingEventsView();
            RecommendedRoutesView = UIRect.Create<RecommendedRoutesViewDesktop>(transform);
            RecommendedRoutesView.Size = new Vector2(447, 239);
        }
        
        protected override void CreateRouteDetailView()
        {
            // A trial user on cycling gets the 447 by 278 trial view; the same user on running
            // gets the 447 by 224 regular view.
            if (Controller.HasTrial && Controller.CurrentSportProfile != SportProfile.Running)
            {
                CreateRouteDetailTrialView(transform);
            }
            else
            {
                RouteDetailView = UIRect.Create<RouteDetailViewDesktop>(transform);
                RouteDetailView.Size = new Vector2(447, 224);
                Controller.RouteDetailController = RouteDetailView.Controller;
            }
        }

        protected override void CreateChallengesView()
        {
            ChallengesView = UIRect.Create<ChallengesViewDesktop>(transform);
            // Restores the page kept on the controller, so a view recreated by
            // RefreshChallengeView opens on the user's last page.
            ChallengesView.CurrentScrolledPage = Controller.LastChallengeScrolledPage;
            // Writes each page change back to the controller, which outlives recreated challenges
            // views.
            ChallengesView.PageView.OnValueChanged.AddListener((_) => {
                Controller.LastChallengeScrolledPage = ChallengesView.PageView.CurrentPage;
            });
            ChallengesView.Size = new Vector2(447.0f, 257.0f);
            NeedsLayoutChildren = true;
        }
        
        protected override void CreateUpcomingEventsView()
        {
            base.CreateUpcomingEventsView();
            UpcomingEventsView.Size = new Vector2(447.0f, 239.0f);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Takes half of the parent's width and all of its height.
            Size = new Vector2(ParentSize.x / 2, ParentSize.y);
            Layout(0, 0, 0, 0, 0, 0, 0, 0);

            
            // Trial users on cycling, who get the taller trial detail view, use a vertical offset
            // of -38 instead of 70.
            if (Controller.HasTrial && Controller.CurrentSportProfile == SportProfile.Cycling)
            {
                RouteDetailView.Layout(0.5f, 0.5f, 1.0f, 1.0f, 0, 0, 20, -38);
            }
            else
            {
                RouteDetailView.Layout(0.5f, 0.5f, 1.0f, 1.0f, 0, 0, 20, 70);

            }
            
            ChallengesView.Layout(0.5f, 0.5f, 0.0f, 1.0f, 20, 0, 0, 4);
            // The recommended routes placement depends on whether challenges are active, and
            // UpdateView deactivates challenges for the running profile.
            var layoutParams = ChallengesView.Active
                ? new LayoutParams(0.5f, 0.5f, 1.0f, 0, 0, 74, 20, 0)
                : new LayoutParams(0.5f, 0.5f, 0.0f, 1.0f, 20, 0, 0, 104);
            
            // Unity's bool conversion skips the layout when the view is missing or destroyed.
            if(RecommendedRoutesView)
                RecommendedRoutesView.Layout(layoutParams);


            if (UpcomingEventsView)
            {
                UpcomingEventsView.Layout(0.5f, 0.5f, 0, 0, 20, 74, 0, 0);
            }
        }
    }
}
