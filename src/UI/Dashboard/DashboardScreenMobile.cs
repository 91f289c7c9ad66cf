/*
 * Mobile dashboard screen that keeps one dashboard view under Content and swaps it between the
 * route dashboard and the online races dashboard. Each Show method runs the base version, removes
 * the current Content child, creates the mobile view and wires its controller to the screen's
 * shared Controller. When challenge data on the route dashboard changes, the screen requests a
 * relayout and starts a coroutine that refreshes the mobile preview over the next two frames.
 */
using System.Collections;
using Sydenor.Backend.Route.Messages;
using Sydenor.UI.Common;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.Tutorial;
using Sydenor.UI.Dialog.Marketing;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Dashboard
{
    public class DashboardScreenMobile : DashboardScreenBase
    {
        protected override TutorialViewBase CreateTutorialView()
        {
            return UIRect.Create<TutorialViewMobile>(transform);
        }

        public override EventsDashboardViewBase GetOnlineRacesDashboardView()
        {
            // The view is looked up under Content instead of being cached, so this returns null
            // while the route dashboard is shown.
            return Content.GetComponentInChildren<OnlineRacesDashboardViewMobile>();
        }

        public override void ShowEventDashboard()
        {
            base.ShowEventDashboard();
            // The old view is removed before the new one is created, so lookups under Content find
            // only the new view.
            CheckClearContent();
            var viewL = UIRect.Create<OnlineRacesDashboardViewMobile>(Content.transform);
            // The links go both ways, so the dashboard controller and the races controller can
            // each reach the other.
            Controller.OnlineRacesDashboardViewController = viewL.Controller;
            viewL.Controller.DashboardController = Controller;
            viewL.transform.localPosition = Vector3.zero;
            viewL.EventDetailView.ShowStartList = Controller.ShowStartList;

            // Records the time of this refresh attempt on the shared Controller.
            Controller.LastRefreshOnlineRacesAttempt = PeldaRia.Utils.Clocks.Clock.Now;
        }

        public void ResetRouteDashboardScroll()
        {
            // Searches the whole screen, not only Content. If no mobile route dashboard exists,
            // there is nothing to reset.
            RouteDashboardViewMobile dashboard = GetComponentInChildren<RouteDashboardViewMobile>();
            if (dashboard == null)
                return;
            dashboard.ResetScroll();
        }

        public override void ShowRouteDashboard(bool immediate = false)
        {
            base.ShowRouteDashboard(immediate);
            CheckClearContent();
            RouteDashboardViewMobile viewL = UIRect.Create<RouteDashboardViewMobile>(Content.transform);
            // The call dispatches to the override below, which adds the challenge wiring after the
            // base wiring.
            ConnectRouteDashboardController(viewL);
        }

        protected override void ConnectRouteDashboardController(RouteDashboardViewBase routeDashboard)
        {
            base.ConnectRouteDashboardController(routeDashboard);
            ConnectChallengesToController(routeDashboard);
        }

        protected override void ConnectChallengesToController(RouteDashboardViewBase routeDashboard)
        {
            routeDashboard.ChallengesView.StartTrialChallenge = Controller.StartTrialChallenge;
            // Relayout is requested only when the route dashboard is the current view or no view
            // is current. The preview coroutine starts on every data change.
            routeDashboard.ChallengesView.DataChanged = () =>
            {
                if (Controller.View.CurrentView == routeDashboard.transform || Controller.View.CurrentView == null)
                    routeDashboard.NeedsLayoutChildren = true;

                StartCoroutine(UpdateMobilePreview());
            };
        }

        /// <summary>
        /// Waits one frame, starts the preview update, waits another frame, then flags the
        /// dashboard for layout. It stops at once if Content holds no mobile route dashboard.
        /// </summary>
        private IEnumerator UpdateMobilePreview()
        {
            RouteDashboardViewMobile routeDashboard = Content.GetComponentInChildren<RouteDashboardViewMobile>();
            if (routeDashboard == null)
                yield break;
            yield return null;
            StartCoroutine(routeDashboard.UpdatePreview());
            yield return null;
            routeDashboard.NeedsLayoutChildren = true;
        }

        private void CheckClearContent()
        {
            if (Content.transform.childCount > 0)
            {
                // Destroy is deferred to the end of the frame, so the old child is detached first
                // to keep it out of childCount and child lookups until then.
                Transform oldChild = Content.transform.GetChild(0);
                oldChild.SetParent(null, false);
                Destroy(oldChild.gameObject);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            // A 66 by 66 button with a corner radius of half its width (33) is drawn as a circle.
            // Its 33 by 33 icon is centred in LayoutChildren.
            menuButton.Size = new Vector2(66f, 66f);
            menuButton.SetCornerRadius(menuButton.Width / 2);
            menuButton.Image.Size = new Vector2(33f, 33f);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            // Content is resized to the screen before the base layout pass runs.
            Content.Size = Size;
            base.LayoutChildren();
            // Centres the icon inside the button with zero offsets.
            menuButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
        }

        protected override MarketingDialogBase CreateMarketingDialog()
        {
            return UIRect.Create<MarketingDialogMobile>();
        }
    }
}
