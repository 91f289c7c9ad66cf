/*
 * Shows a finished activity's summary as an overlay: a title, activity info, power and heart-rate
 * zones, route details, rating, career points and optional live-segment, multi-lap or group-ride
 * results. Awake attaches an ActivityDetailScreenController, which later pushes data in through
 * the public Set methods. Initialize builds a scroll view and asks the subclass for each section
 * through the abstract Create methods, so subclasses choose the concrete views. LayoutChildren
 * positions the sections inside the scroll content. The live-segments view stays hidden and
 * scrolling stays off until that view reports segments to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.LiveSegments;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Activity.Career;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Subclasses supply the concrete section views; this base owns their creation order, wiring
    /// and layout.
    /// </summary>
    public abstract class ActivityDetailScreenBase : OverlayScreen
    {
        /// <summary>
        /// Added in Awake, so it exists before Initialize runs and before any outside Set call.
        /// </summary>
        public ActivityDetailScreenController Controller { get; private set; }

        /// <summary>
        /// Holds every section; its Content transform, exposed as ScrollViewTransform, is the
        /// parent given to the live-segments view.
        /// </summary>
        protected UIScrollView contentScrollView;

        protected ActivityInfoViewBase activityInfo;
        protected TitleViewBase title;
        protected ActivityZonesViewBase activityZones;
        protected ActivityRouteViewBase routeView;
        protected ActivityRatingViewBase ratingView;
        protected MultiLapResultViewBase multiLapResultView;
        protected ActivityCareerViewBase careerView;

        protected ActivityLiveSegmentsView liveSegmentsView;

        /// <summary>
        /// Checked by type in SetMultiLapResult and SetGroupRideResult; if it is null or neither
        /// result type, those calls do nothing.
        /// </summary>
        protected UIView resultView;

        protected Transform ScrollViewTransform
        {
            get { return contentScrollView.Content.transform; }
        }

        protected override void Awake()
        {
            base.Awake();
            // The controller lives on the same GameObject and looks this screen up again in its
            // own Awake.
            Controller = gameObject.AddComponent<ActivityDetailScreenController>();
        }

        protected abstract TitleViewBase CreateTitleView();
        protected abstract ActivityInfoViewBase CreateActivityInfoView();
        protected abstract ActivityRouteViewBase CreateRouteView();
        protected abstract ActivityZonesViewBase CreateZonesView();
        protected abstract ActivityRatingViewBase CreateRatingView();
        protected abstract ActivityCareerViewBase CreateCareerView();
        /// <summary>
        /// Called by the controller at setup and again whenever import, upload or processing
        /// messages arrive; processing updates pass a null reupload action.
        /// </summary>
        public abstract void SetImportState(ActivityImportState state, string activityId, Action<string> showTrainingDiaryAction, Action reUploadAction);

        protected override void Initialize()
        {
            base.Initialize();

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = "contentScrollView";
            contentScrollView.Horizontal = false;
            // Scrolling starts off in both directions and the vertical bar is removed;
            // LayoutChildren turns vertical scrolling on only when there are live segments.
            contentScrollView.Vertical = false;
            Destroy(contentScrollView.VerticalScrollBar.gameObject);

            title = CreateTitleView();
            // The title's close button closes the whole overlay.
            title.CloseButtonAction = Close;

            activityInfo = CreateActivityInfoView();

            activityZones = CreateZonesView();

            routeView = CreateRouteView();

            ratingView = CreateRatingView();
            
            careerView = CreateCareerView();

            // Unlike the other sections, live segments use a fixed view type parented directly to
            // the scroll content, and they stay hidden until LayoutChildren finds data.
            liveSegmentsView = Create<ActivityLiveSegmentsView>(ScrollViewTransform);
            liveSegmentsView.Hidden = true;
            liveSegmentsView.ParentScreen = this;

            // Escape closes the screen the same way the title close button does.
            CloseOnEscape = true;
        }

        public virtual void SetCareerPoints(int ridePoints, int bonusPoints)
        {
            careerView.Set(ridePoints, bonusPoints);
        }

        public void SetActivityInfoCycling(DateTime startTimeUtc, double difficulty, double tss, double intensity, double averageHr, double averageCadence, double averagePower, double averageSpeed, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            activityInfo.Set(startTimeUtc, difficulty, tss, intensity, averageHr, averageCadence, averagePower, averageSpeed, unitSystem, totalTime, movingTime, distance, maxAltitude, climb, work);
        }

        public void SetActivityInfoRunning(DateTime startTimeUtc, double difficulty, double avgHeartRate, double stepsPerMinute, double pace, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            activityInfo.Set(startTimeUtc, difficulty, avgHeartRate, stepsPerMinute, pace, unitSystem, totalTime, movingTime, distance, maxAltitude, climb, work);
        }

        public void SetTitle(string countryCode, string activityName)
        {
            title.SetTitle(activityName);
            Sprite flag = Common.CountryFlagImage.CreateSprite(countryCode);
            // The flag sprite from the country code is drawn at a fixed 40 by 27 icon size.
            title.SetTitleIcon(flag, new Vector2(40, 27));
        }

        public virtual void SetRouteDetail(RouteDetailData route, UnitSystem unitSystem, Action<bool> favouriteAction)
        {
            // Both waiting indicators are cleared before the null check, so a null route still
            // stops them but leaves the route view unchanged.
            ratingView.SetWaitingIndicator(false);
            routeView.SetWaitingIndicator(false);
            if (route == null)
            {
                return;
            }
            var routeInfo = route.RouteInfo;
            // Highest quality among the route's videos, or 0 when HasVideo is false; Max on an
            // empty list would throw, so HasVideo must mean at least one video exists.
            var maxQualityLevel = routeInfo.HasVideo ? routeInfo.Videos.Max(v => v.Quality) : 0;
            var progress = Controller.GetRouteProgress(routeInfo);
            this.routeView.Set(routeInfo.Rating, routeInfo.Length, routeInfo.AvgSlope, routeInfo.MaxSlope, route.Record.TotalSeconds, routeInfo.IsFavourite, maxQualityLevel, unitSystem, routeInfo.VideoScreen, routeInfo.Profile, progress, favouriteAction, routeInfo.Id == 93394);
        }

        public virtual void SetRatingView(Action<int> ratingChangedAction)
        {
            ratingView.Set(ratingChangedAction);
        }

        public virtual void SetMultiLapResult(MultiLapResultData resultData)
        {
            if (resultView is MultiLapResultViewBase multiLapResultView)
            {
                multiLapResultView.Set(resultData.BestLapTime, resultData.AverageLapTime);
                // Requests a new layout pass so the filled result view gets positioned.
                NeedsLayoutChildren = true;
            }
        }
        
        public virtual void SetGroupRideResult(GroupRideResultData resultData)
        {
            if (resultView is GroupRideResultViewBase groupRideResultView)
            {
                groupRideResultView.Set(resultData.AveragePower, resultData.TotalPowerSavings, resultData.PowerData, resultData.SavingsData);
                NeedsLayoutChildren = true;
            }
        }

        public virtual void SetLiveSegments(ActivityLiveSegmentResultsData liveSegmentsResults, int segmentsOnRoute, UnitSystem unitSystem, Action showConnectedApps)
        {
            liveSegmentsView.SetData(liveSegmentsResults, segmentsOnRoute, unitSystem, showConnectedApps);
        }

        /// <summary>
        /// The heart-rate lists default to null; the controller passes null for any attribute
        /// without samples or user zones.
        /// </summary>
        public void SetZones(List<double> powerZonesTime, List<double> powerZonesPercent, List<double> hrZonesTime = null, List<double> hrZonesPercent = null)
        {
            activityZones.AddZoneValues(powerZonesTime, powerZonesPercent, hrZonesTime, hrZonesPercent);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            contentScrollView.Size = new Vector2(Width, Height);

            contentScrollView.Content.Width = Width;
            // Content is taller than the viewport by the live-segments height plus 80. For
            // example, a height of 800 and segments 300 high give 1180, which leaves room to
            // scroll down to the segments.
            contentScrollView.Content.Height = Height + liveSegmentsView.Height + 80;

            title.Width = Width;
            title.CenterX = Width / 2;

            activityInfo.Layout(0.5f, 0f, 1f, 0f, 0f, 0f, 20, 0f);
            // The info view is placed first because the route and career views are positioned
            // relative to it.
            activityInfo.Top = title.Bottom;

            // The route view sits 20 units to the right of the info view with matching tops; the
            // career view goes 20 units below the route view.
            routeView.Left = activityInfo.Right + 20;
            routeView.Top = activityInfo.Top;
            
            careerView.Left = routeView.Left;
            careerView.Top = routeView.Bottom + 20;

            // Vertical scrolling and the segments view are switched on together, once the view
            // reports something to show.
            if (liveSegmentsView.HasSegmentsToShow)
            {
                contentScrollView.Vertical = true;
                liveSegmentsView.Hidden = false;
            }
        }
    }
}
