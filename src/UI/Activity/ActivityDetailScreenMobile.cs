/*
 * Mobile version of the activity detail screen. It creates the mobile views and swaps in a compact
 * mobile career view when compact views are requested. Import state is passed to the info view
 * rather than to a separate card, and no navigation graph is built. LayoutChildren places the
 * zones view, rating view and route view to the right of the info view, and the live segments view
 * below it.
 */
using Sydenor.Backend.Activity;
using Sydenor.UI.Activity.Career;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityDetailScreenMobile : ActivityDetailScreenBase
    {
        protected override TitleViewBase CreateTitleView() => UIRect.Create<TitleViewMobile>(ScrollViewTransform);
        protected override ActivityInfoViewBase CreateActivityInfoView() => UIRect.Create<ActivityInfoViewMobile>(ScrollViewTransform);
        protected override ActivityRouteViewBase CreateRouteView() => UIRect.Create<ActivityRouteViewMobile>(ScrollViewTransform);
        protected override ActivityZonesViewBase CreateZonesView() => UIRect.Create<ActivityZonesViewMobile>(ScrollViewTransform);
        protected override ActivityRatingViewBase CreateRatingView() => UIRect.Create<ActivityRatingViewMobile>(ScrollViewTransform);
        protected override ActivityCareerViewBase CreateCareerView() => UIRect.Create<ActivityCareerViewMobile>(ScrollViewTransform);

        /// <summary>
        /// Same one-time compact swap as on desktop. The layout flag is raised so the replacement
        /// view is positioned.
        /// </summary>
        public override void SetCareerPoints(int ridePoints, int bonusPoints)
        {
            if (Controller.UseCompactViews && (careerView is not ActivityCareerViewMobileCompact))
            {
                Destroy(careerView.gameObject);
                careerView = UIRect.Create<ActivityCareerViewMobileCompact>(ScrollViewTransform);
                NeedsLayoutChildren = true;
            }

            base.SetCareerPoints(ridePoints, bonusPoints);
        }

        public override void SetMultiLapResult(MultiLapResultData resultData)
        {
            // Created before the base setter receives the data.
            resultView = UIRect.Create<MultiLapResultViewMobile>(ScrollViewTransform);
            base.SetMultiLapResult(resultData);
        }

        public override void SetGroupRideResult(GroupRideResultData resultData)
        {
            resultView = UIRect.Create<GroupRideResultViewMobile>(ScrollViewTransform);
            base.SetGroupRideResult(resultData);
        }

        public override void SetImportState(ActivityImportState state,
                                            string activityId,
                                            Action<string> showTrainingDiaryAction,
                                            Action reUploadAction)
        {
            // Passed on only when the info view is the mobile type; otherwise the call does
            // nothing.
            if (activityInfo is ActivityInfoViewMobile infoView)
            {
                infoView.SetImportState(state, activityId, showTrainingDiaryAction, reUploadAction);
            }
        }

        /// <summary>
        /// Uses 20-unit gaps. For example, if the info view's right edge is at 400, the zones view
        /// and the rating view both start at x 420. The zones view is centred vertically on the
        /// info view, and the rating view shares its bottom edge.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            activityZones.CenterY = activityInfo.CenterY;
            activityZones.Left = activityInfo.Right + 20;

            ratingView.Bottom = activityInfo.Bottom;
            ratingView.Left = activityInfo.Right + 20;

            routeView.CenterY = ratingView.CenterY;
            routeView.Left = ratingView.Right + 20;

            // Puts the career view directly below the title's height.
            careerView.Top = title.GetHeight();

            if (resultView != null)
            {
                resultView.CenterY = careerView.CenterY;
                resultView.Left = careerView.Right + 20;
            }

            liveSegmentsView.Left = activityInfo.Left;
            liveSegmentsView.Top = activityInfo.Bottom + 20;
        }
    }
}
