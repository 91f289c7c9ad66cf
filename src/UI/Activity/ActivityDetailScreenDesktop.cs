/*
 * Desktop version of the activity detail screen. The Create overrides build the desktop views
 * under ScrollViewTransform. Initialize adds an upload-state card and a UINavigation component.
 * Most setters call the base setter first and then rebuild the navigation graph, so the links
 * between buttons follow which buttons currently exist. LayoutChildren lays out the zones view,
 * the rating view and the upload card in a row below the info view. The compact career view and
 * the result views are created when their setters run.
 */
using AiUnity.Common.Extensions;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Settings;
using Sydenor.UI.Activity.Career;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.LiveSegments;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using System.Collections.Generic;
using System;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.LorvaVo;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityDetailScreenDesktop : ActivityDetailScreenBase
    {
        /// <summary>
        /// Added in Initialize. UpdateNavigation clears and rebuilds it on every call.
        /// </summary>
        private UINavigation navigation;
        /// <summary>
        /// Created in Initialize and filled only through SetImportState. Its ActionButton can
        /// become a navigation node.
        /// </summary>
        private ActivityImportStateView uploadStateView;

        /// <summary>
        /// Each factory creates the desktop variant of a view as a child of ScrollViewTransform.
        /// </summary>
        protected override TitleViewBase CreateTitleView() => UIRect.Create<TitleViewDesktop>(ScrollViewTransform);
        protected override ActivityInfoViewBase CreateActivityInfoView() => UIRect.Create<ActivityInfoViewDesktop>(ScrollViewTransform);
        protected override ActivityRouteViewBase CreateRouteView() => UIRect.Create<ActivityRouteViewDesktop>(ScrollViewTransform);
        protected override ActivityZonesViewBase CreateZonesView() => UIRect.Create<ActivityZonesViewDesktop>(ScrollViewTransform);
        protected override ActivityRatingViewBase CreateRatingView() => UIRect.Create<ActivityRatingViewDesktop>(ScrollViewTransform);
        protected override ActivityCareerViewBase CreateCareerView() => UIRect.Create<ActivityCareerViewDesktop>(ScrollViewTransform);

        protected override void Initialize()
        {
            base.Initialize();

            uploadStateView = UIRect.Create<ActivityImportStateView>(ScrollViewTransform);

            navigation = this.AddComponent<UINavigation>();

            // Hidden when TgManager.IsB2BGuest() returns true.
            uploadStateView.Hidden = TgManager.IsB2BGuest();
        }

        public override void SetCareerPoints(int ridePoints, int bonusPoints)
        {
            // The type check means the swap to the compact desktop career view happens only once,
            // even if points are set again. NeedsLayoutChildren is raised so the new view gets
            // positioned. The base call comes after the swap, so the points go to the new view.
            if (Controller.UseCompactViews && (careerView is not ActivityCareerViewDesktopCompact))
            {
                Destroy(careerView.gameObject);
                careerView = UIRect.Create<ActivityCareerViewDesktopCompact>(ScrollViewTransform);
                NeedsLayoutChildren = true;
            }

            base.SetCareerPoints(ridePoints, bonusPoints);
        }

        public override void SetImportState(
            ActivityImportState state,
            string activityId,
            Action<string> showTrainingDiaryAction,
            Action reUploadAction)
        {
            // The new state can show or hide ActionButton, so the navigation is rebuilt
            // afterwards.
            uploadStateView.Set(state, activityId, showTrainingDiaryAction, reUploadAction);
            UpdateNavigation();
        }

        public override void SetRatingView(Action<int> ratingChangedAction)
        {
            // The base setter runs first, so the rating nodes that UpdateNavigation reads already
            // reflect the new view.
            base.SetRatingView(ratingChangedAction);
            UpdateNavigation();
        }

        public override void SetMultiLapResult(MultiLapResultData resultData)
        {
            // Creates the result view before handing the data to the base setter.
            resultView = UIRect.Create<MultiLapResultViewBase>(ScrollViewTransform);
            base.SetMultiLapResult(resultData);
        }

        public override void SetGroupRideResult(GroupRideResultData resultData)
        {
            resultView = UIRect.Create<GroupRideResultViewBase>(ScrollViewTransform);
            base.SetGroupRideResult(resultData);
        }

        public override void SetRouteDetail(
            RouteDetailData route,
            UnitSystem unitSystem,
            Action<bool> favouriteAction)
        {
            // The route may add or drop the favourite button, so the navigation is rebuilt after
            // the base setter.
            base.SetRouteDetail(route, unitSystem, favouriteAction);
            UpdateNavigation();
        }

        public override void SetLiveSegments(
            ActivityLiveSegmentResultsData liveSegmentsResults,
            int segmentsOnRoute,
            UnitSystem unitSystem,
            Action showConnectedApps)
        {
            // The segment views created by the base setter must exist before UpdateNavigation
            // turns them into nodes.
            base.SetLiveSegments(liveSegmentsResults, segmentsOnRoute, unitSystem, showConnectedApps);
            UpdateNavigation();
        }

        /// <summary>
        /// Runs after the base layout and uses 20-unit gaps. For example, if the info view's bottom
        /// is at 300, the zones view, rating view and upload card all get top 320, side by side,
        /// and the live segments view goes 20 below the zones view.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            activityZones.Top = activityInfo.Bottom + 20;
            activityZones.Left = activityInfo.Left;

            ratingView.Top = activityZones.Top;
            ratingView.Left = activityZones.Right + 20;

            uploadStateView.Top = activityZones.Top;
            uploadStateView.Left = ratingView.Right + 20;

            // Null until a multi-lap or group ride result has been set.
            if (resultView != null)
            {
                resultView.CenterY = careerView.CenterY;
                resultView.Left = careerView.Right + 20;
            }

            liveSegmentsView.Left = activityZones.Left;
            liveSegmentsView.Top = activityZones.Bottom + 20;
        }

        /// <summary>
        /// Returns early while the navigation component is disabled. Otherwise it clears every node
        /// and re-adds only the controls that exist or are visible; a missing control's variable
        /// stays null. The ?? fallback chains then route each direction to the nearest control that
        /// is present.
        /// </summary>
        private void UpdateNavigation()
        {
            if (!navigation.enabled)
            {
                return;
            }

            navigation.Clear();

            // The title's close button is the final fallback for most directions and becomes the
            // default focus.
            var navBack = navigation.Add(title.CloseButton.ButtonComponent);
            // The zone previous and next buttons get nodes only when they are active in the
            // hierarchy.
            var navPrevButton =
                activityZones.PrevButton.ActiveInHierarchy ? navigation.Add(activityZones.PrevButton.ButtonComponent) : null;
            var navNextButtonComponent =
                activityZones.NextButton.ActiveInHierarchy ? navigation.Add(activityZones.NextButton.ButtonComponent) : null;
            var navFavouriteButton =
                routeView.FavouriteButton == null ? null : navigation.Add(routeView.FavouriteButton.ButtonComponent);
            // No node is added while the button is hidden. For example, in the Importing state
            // this node stays null.
            var navActionButton =
                uploadStateView.ActionButton == null || uploadStateView.ActionButton.Hidden ? null : navigation.Add(uploadStateView.ActionButton.ButtonComponent);

            (var navRatingButtons, var navRatingFeedback) =
                NavigationNodesFactory.GetRatingViewNodes(navigation, ratingView.RatingView);

            var navSegmentsButtons = new List<Node>();
            Node navSegmentConnectToStrava;

            // With segments to show, each segment view gets its own node and no Strava node
            // exists. Otherwise the whole live segments view is a single node, and the Strava
            // connect button is added only when AppConfig.CanUseExternalBrowser is true.
            if (!liveSegmentsView.NoDataView && liveSegmentsView.HasSegmentsToShow)
            {
                foreach (var liveSegmentView in liveSegmentsView.LiveSegmentsViews)
                {
                    navSegmentsButtons.Add(navigation.Add(liveSegmentView.SelectableComponent));
                }

                navSegmentConnectToStrava = null;
            }
            else
            {
                navSegmentConnectToStrava =
                    AppConfig.CanUseExternalBrowser ? navigation.Add(liveSegmentsView.ConnectStravaAccountButton.ButtonComponent) : null;

                navSegmentsButtons.Add(navigation.Add(liveSegmentsView.SelectableComponent));
            }

            // In the else branch the list holds exactly one node, so the left and right nodes are
            // the same. In the other branch, an empty LiveSegmentsViews makes both null.
            var navSegmentLeft = navSegmentsButtons.IsNullOrEmpty() ? null : navSegmentsButtons[0];
            var navSegmentRight = navSegmentsButtons.IsNullOrEmpty() ? null : navSegmentsButtons[^1];

            // Each chain picks the first node that exists. For example, with no Strava button and
            // no segments, navActivityZonesPrev falls back to navBack.
            var navActivityZonesPrev = navSegmentConnectToStrava ?? navSegmentLeft ?? navBack;
            var navActivityZonesNext = navRatingFeedback ?? navActivityZonesPrev;
            var navRouteView = navFavouriteButton ?? navBack;
            var navRouteRight = navFavouriteButton ?? navActivityZonesNext;
            // This chain can still be null if every candidate is absent.
            var navCareerView = navSegmentRight
                    ?? navActionButton
                    ?? navRatingFeedback
                    ?? navFavouriteButton
                    ?? navNextButtonComponent
                    ?? navPrevButton;

            var navCareerViewRight = navNextButtonComponent ?? navPrevButton ?? navBack;

            // From the back button, left, right and down all go to the route area, and up goes to
            // the career area.
            navBack.Left(navRouteRight)
                    .Right(navRouteRight)
                    .Down(navRouteRight)
                    .Up(navCareerView);

            // The null-conditional skips the whole chain when there is no favourite button, and
            // the same applies to the optional nodes below.
            navFavouriteButton?.Left(navCareerViewRight)
                    .Right(navBack)
                    .Down(navActivityZonesNext)
                    .Up(navBack);

            NavigationNodesFactory.CreateRatingViewNavigation(
                navRatingButtons,
                navCareerViewRight,
                navActionButton,
                navActivityZonesPrev,
                navRouteView);

            navActionButton?.Left(navRatingFeedback)
                    .Right(navBack)
                    .Down(navActivityZonesPrev)
                    .Up(navFavouriteButton);

            navNextButtonComponent?.Left(navPrevButton ?? navActionButton)
                    .Right(navRatingFeedback)
                    .Down(navActivityZonesPrev)
                    .Up(navBack);

            navPrevButton?.Left(navActionButton)
                    .Right(navNextButtonComponent)
                    .Down(navActivityZonesPrev)
                    .Up(navBack);

            // This chain ends in navBack, so navCareerUpCandidate and navTitleView are never null.
            var navCareerUpCandidate = navPrevButton ?? navNextButtonComponent ?? navActivityZonesNext ?? navFavouriteButton ?? navBack;
            var navTitleView = navSegmentConnectToStrava ?? navCareerUpCandidate;
            // In the branch that creates the Strava node, navSegmentLeft is the single live
            // segments view node.
            navSegmentConnectToStrava?.Down(navSegmentLeft).Up(navActionButton ?? navCareerUpCandidate);

            if (!liveSegmentsView.NoDataView && liveSegmentsView.HasSegmentsToShow)
            {
                // Segment nodes form a vertical chain. With three segments: [0].Up is
                // navTitleView, [0].Down is [1], [1] links to [0] and [2], and [2].Down is
                // navBack.
                for (var i = 0; i < navSegmentsButtons.Count; ++i)
                {
                    var left = i > 0 ? navSegmentsButtons[i - 1] : navTitleView;

                    var right = i < navSegmentsButtons.Count - 1 ? navSegmentsButtons[i + 1] : navBack;

                    navSegmentsButtons[i].Up(left).Down(right);
                }
            }
            else
            {
                // This branch added exactly one node, so navSegmentLeft is not null here.
                navSegmentLeft.Up(navTitleView).Down(navBack);
            }

            // The topology is updated only after every link is set.
            navigation.Default = navBack;
            navigation.UpdateTopology();
        }
    }
}
