/*
 * Drives the activity detail screen. SetActivityData takes a finished activity's view model, rider
 * samples, points and optional lap or group-ride results; it derives averages, pace, difficulty
 * and zone times and pushes each piece into the ActivityDetailScreenBase on the same GameObject.
 * It also fills a summary object, SignalRActivityData, with career points, averages and totals.
 * Afterwards, route-detail, import, upload and processing messages refresh the screen, but only
 * when they match the stored route id or the activity's local id. Screen actions such as
 * favourite, rating, reupload and opening web pages come back through callbacks handed to the
 * screen, and closing ends the app's training-session state.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.LiveSegments;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// The explicit handlers compare incoming ids with routeId and with the view model stored by
    /// SetActivityData.
    /// </summary>
    public class ActivityDetailScreenController :
        BaseScreenController,
        IHandle<RouteDetailRefreshedMessage>,
        IHandle<ActivityImportRefreshedMessage>,
        IHandle<ActivityUploadStatusMessage>,
        IHandle<ActivityProcessingMessage>,
        IHandle<CompAppActionMessage<CompAppCloseSummaryData>>
    {
        private ActivityDetailScreenBase screen;
        private RouteManager routeManager;
        /// <summary>
        /// There are two activity managers; Reupload picks the one that matches the concrete type
        /// of the view model's ActivityData.
        /// </summary>
        private IActivityManager activityManagerOld;
        private ActivityManagerNew activityManagerNew;
        private UserData user;
        private IActivityDataViewModel activityDataViewModel;
        private MySydenorUris mySydenorUris;
        private ISignalRAppStateProvider signalRAppStateProvider;
        private SydenorComUrlProvider urlProvider;
        /// <summary>
        /// Set from the route in SetActivityData; it is used by the favourite, rating and
        /// route-refresh paths.
        /// </summary>
        private int routeId;
        /// <summary>
        /// Created once and filled in pieces: SetActivityInfo sets averages and totals, and
        /// SetActivityData sets career points last.
        /// </summary>
        private readonly AppTrainingSessionSummaryData signalRActivityData = new AppTrainingSessionSummaryData();

        /// <summary>
        /// Read from the user on every access, so each Set call uses the current setting.
        /// </summary>
        private UnitSystem UnitSystem => user.UnitSystem;

        /// <summary>
        /// True when a multi-lap or group-ride result was supplied.
        /// </summary>
        public bool UseCompactViews { get;private set; }

        public AppTrainingSessionSummaryData SignalRActivityData => signalRActivityData;

        protected override void Awake()
        {
            base.Awake();

            // The screen is found on this component's GameObject; the screen added this controller
            // in its own Awake.
            screen = GetScreen<ActivityDetailScreenBase>();
            routeManager = IoC.Get<RouteManager>();
            activityManagerOld = IoC.Get<IActivityManager>();
            activityManagerNew = IoC.Get<ActivityManagerNew>();
            user = IoC.Get<IUserManager>().GetUser();
            mySydenorUris = IoC.Get<MySydenorUris>();
            urlProvider = IoC.Get<SydenorComUrlProvider>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
        }

        public void SetActivityData(
            IActivityDataViewModel dataViewModel,
            ActivityImportState importState,
            RouteRider rider,
            double trainingTime,
            int sydenorPoints,
            int bonusSydenorPoints,
            ActivityLiveSegmentResultsData liveSegmentsResults,
            MultiLapResultData multiLapResult = null,
            GroupRideResultData groupRideResult = null
            )
        {
            // A null view model or rider throws before anything is shown.
            activityDataViewModel = dataViewModel ?? throw new ArgumentNullException(nameof(dataViewModel));
            if (rider == null)
            {
                throw new ArgumentNullException(nameof(rider));
            }

            // A missing RouteId becomes 0 through GetValueOrDefault; if the manager has no route
            // for the id, the method throws.
            var route = routeManager.GetRouteDetail(activityDataViewModel.RouteId.GetValueOrDefault());
            if (route == null)
            {
                throw new ArgumentNullException(nameof(route), "Unable to get route from manager");
            }

            UseCompactViews = multiLapResult != null || groupRideResult != null;
            // Stored before the setters run, so the favourite and rating callbacks and the
            // route-refresh handler target this route.
            routeId = route.Id;
            SetActivityTitle(route);
            SetActivityInfo(rider, trainingTime);
            SetRouteData(route);
            SetRating();
            SetZonesData(rider);
            SetImportState(importState);
            // If the route info is null, the segment count passed is 0.
            SetLiveSegments(liveSegmentsResults, route.RouteInfo?.LiveSegmentsCount ?? 0);
            if (multiLapResult != null)
            {
                SetMultiLapResult(multiLapResult);
            }
            
            if (groupRideResult != null)
            {
                SetGroupRideResult(groupRideResult);
            }
            
            screen.SetCareerPoints(sydenorPoints, bonusSydenorPoints);
            signalRActivityData.CareerPoints = new AppTrainingSessionSummaryCareerPointsData(){Bonus = bonusSydenorPoints, Ride = sydenorPoints};
        }

        public override void OnClose()
        {
            // Ends the app-state training session before the base close logic runs.
            signalRAppStateProvider.EndTrainingSessionState();
            base.OnClose();
        }

        public float GetRouteProgress(RouteInfoData route)
        {
            return routeManager.GetRouteProgress(route);
        }

        void IHandle<CompAppActionMessage<CompAppCloseSummaryData>>.Handle(CompAppActionMessage<CompAppCloseSummaryData> message)
        {
            // Only CloseSummary actions close the screen; other actions on this message type are
            // ignored.
            if (message.Action != CompAppIncomingActionType.CloseSummary)
            {
                return;
            }
            
            screen.Close();
        }

        private void SetMultiLapResult(MultiLapResultData resultData)
        {
            screen.SetMultiLapResult(resultData);
        }
        
        private void SetGroupRideResult(GroupRideResultData resultData)
        {
            screen.SetGroupRideResult(resultData);
        }

        private void SetActivityTitle(RouteDetailData route)
        {
            screen.SetTitle(
                route.RouteInfo.CountryCode,
                String.IsNullOrEmpty(activityDataViewModel.Title) ? route.RouteInfo.Name : activityDataViewModel.Title
            );
        }

        private void SetRating()
        {
            screen.SetRatingView(UpdateRouteRating);
        }

        private void SetActivityInfo(RouteRider rider, double trainingTime)
        {
            // Each value is NaN when the rider has no samples buffer for that attribute; the same
            // values go to both the screen and the summary object.
            var avgHr = GetAverageValue(rider, SydenorAttribute.HeartRate);
            var avgPower = GetAverageValue(rider, SydenorAttribute.Power);
            var avgSpeed = GetAverageValue(rider, SydenorAttribute.Speed);
            var maxAltitude = GetMaxValue(rider, SydenorAttribute.Altitude);
            var work = rider.Work;

            var averages = new AppTrainingSessionSummaryAvarageData
            {
                HeartRate = avgHr,
                Power = avgPower,
                Speed = avgSpeed
            };
            var totals = new AppTrainingSessionSummaryTotalData
            {
                Time = activityDataViewModel.ElapsedTimeInSeconds,
                Distance = activityDataViewModel.TraveledDistanceInMetres
            };

            // Sport types mapping to neither cycling nor running throw here, so averages and
            // totals are only stored for these two.
            switch (activityDataViewModel.SportType.ToSportProfile())
            {
                case SportProfile.Cycling:
                    var avgCadence = GetAverageValue(rider, SydenorAttribute.Cadence);
                    averages.Cadence = avgCadence;
                    screen.SetActivityInfoCycling(
                        activityDataViewModel.StartTimeUtc.ToLocalTime(),
                        GetDifficulty(work),
                        rider.TrainingStressScore,
                        rider.IntensityFactor,
                        avgHr,
                        avgCadence,
                        avgPower,
                        avgSpeed,
                        UnitSystem,
                        activityDataViewModel.ElapsedTimeInSeconds,
                        trainingTime,
                        activityDataViewModel.TraveledDistanceInMetres,
                        maxAltitude,
                        rider.Climb,
                        work);
                    break;

                case SportProfile.Running:
                    // Pace is minutes per kilometre from moving time. For example, 1800 s is 30
                    // min, and over 6000 m (6 km) that gives 5.0. Zero distance yields NaN instead
                    // of a division by zero.
                    var trainingTimeMin = trainingTime.ConvertTime(Unit.Second, Unit.Minute);
                    var distanceKm = activityDataViewModel.TraveledDistanceInMetres.ConvertLength(Unit.Meter, Unit.Kilometer);
                    var avgPace = distanceKm > 0 ? trainingTimeMin / distanceKm : Double.NaN;
                    // Cadence samples are shown as steps per minute for running, but they are not
                    // added to the summary averages in this branch.
                    var avgStepsPerMin = GetAverageValue(rider, SydenorAttribute.Cadence);
                    screen.SetActivityInfoRunning(
                        activityDataViewModel.StartTimeUtc.ToLocalTime(),
                        GetDifficulty(work),
                        avgHr,
                        avgStepsPerMin,
                        avgPace,
                        UnitSystem,
                        activityDataViewModel.ElapsedTimeInSeconds,
                        trainingTime,
                        activityDataViewModel.TraveledDistanceInMetres,
                        maxAltitude,
                        rider.Climb,
                        work);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            signalRActivityData.Averages = averages;
            signalRActivityData.Totals = totals;
        }

        private void SetImportState(ActivityImportState importState)
        {
            // The server id lets the screen open the online activity page; ShowActivityDetail
            // opens the training diary instead when the id is empty.
            screen.SetImportState(importState, activityDataViewModel.ServerId, ShowActivityDetail, Reupload);
        }

        private (System.Collections.Generic.List<double>, System.Collections.Generic.List<double>) GetZonesTimeAndPercent(RouteRider rider, SydenorAttribute attribute)
        {
            System.Collections.Generic.List<double> timeInZones = null;
            System.Collections.Generic.List<double> percentTimeInZones = null;
            ActivityValuesBuffer buffer = rider.GetSamplesBuffer(attribute);
            var userZones = user.GetZonesForAttribute(attribute);
            
            // Both lists stay null unless the rider has at least one valid sample and the user has
            // zones for the attribute; then both come from the same samples and zones.
            if (buffer != null && buffer.ValidCount > 0 && userZones != null)
            {
                timeInZones = ActivityHelper.GetTimeInZones(userZones, buffer.Samples);
                percentTimeInZones = ActivityHelper.GetPercentTimeInZones(userZones, buffer.Samples);
            }

            return (timeInZones, percentTimeInZones);
        }
        
        private void SetZonesData(RouteRider rider)
        {
            var (powerZonesTime, powerZonesPercent) = GetZonesTimeAndPercent(rider, SydenorAttribute.Power);
            var (hrZonesTime, hrZonesPercent) = GetZonesTimeAndPercent(rider, SydenorAttribute.HeartRate);
            // Power and heart rate go through the same helper, so either pair can be null on its
            // own.
            screen.SetZones(powerZonesTime, powerZonesPercent, hrZonesTime, hrZonesPercent);
        }

        private void SetFavouriteRoute(bool favourite)
        {
            // Called from the route view's favourite toggle with the new state, for the route
            // stored in routeId.
            if (favourite)
            {
                routeManager.AddToFavourites(routeId);
            }
            else
            {
                routeManager.RemoveFromFavourites(routeId);
            }
        }

        private void UpdateRouteRating(int rating)
        {
            routeManager.RateRoute(routeId, rating);
        }

        private void SetRouteData(RouteDetailData route)
        {
            // Guards the route-refresh handler, which also calls this method.
            if (screen == null)
            {
                return;
            }
            screen.SetRouteDetail(route, UnitSystem, SetFavouriteRoute);
        }

        private void SetLiveSegments(ActivityLiveSegmentResultsData liveSegmentsResults, int segmentsOnRoute)
        {
            screen.SetLiveSegments(liveSegmentsResults, segmentsOnRoute, UnitSystem, ShowConnectedApps);
        }

        private async void ShowConnectedApps()
        {
            // When the provider returns no URL, nothing is opened.
            var url = await urlProvider?.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.ConnectedApps);
            if (url == null)
            {
                return;
            }
            
            UIUtils.OpenUrl(url);
        }

        private async void ShowActivityDetail(string activityId)
        {
            string url;
            // An empty id opens the training diary instead of a single activity's page.
            if (String.IsNullOrEmpty(activityId))
            {
                url = await mySydenorUris.GetUrlForTrainingDiary();
            }
            else
            {
                url = await mySydenorUris.GetUrlForActivityDetail(activityId);
            }

            UIUtils.OpenUrl(url);
        }

        private void Reupload()
        {
            // The concrete type of ActivityData picks the path: ActivityData goes to the old
            // manager's import, ActivityDataNew goes to the new manager's upload with no
            // cancellation, and anything else is only logged.
            if (activityManagerOld != null && activityDataViewModel.ActivityData is ActivityData)
            {
                activityManagerOld.StartImport(activityDataViewModel.ActivityData as ActivityData);
            }
            else if (activityManagerNew != null && activityDataViewModel.ActivityData is ActivityDataNew)
            {
                activityManagerNew.UploadActivity(activityDataViewModel.ActivityData as ActivityDataNew, System.Threading.CancellationToken.None);
            }
            else
            {
                log.Error("Mismatch between activity manager type and activity data view model");
            }
        }
        
        void IHandle<RouteDetailRefreshedMessage>.Handle(RouteDetailRefreshedMessage message)
        {
            // Refreshes for other routes are ignored.
            if (message.RouteId == routeId)
            {
                SetRouteData(message.RouteDetail);
            }
        }

        void IHandle<ActivityImportRefreshedMessage>.Handle(ActivityImportRefreshedMessage message)
        {
            // The message's long local id is converted with FromLong before being compared with
            // the view model's id.
            if (activityDataViewModel.LocalId == message.LocalId.FromLong())
            {
                screen.SetImportState(message.Import.State, message.ActivityId.ToString(), ShowActivityDetail, Reupload);
            }
        }

        void IHandle<ActivityProcessingMessage>.Handle(ActivityProcessingMessage message)
        {
            if (activityDataViewModel.LocalId == message.ActivityLocalId)
            {
                // Processing updates pass no reupload action to the screen.
                screen.SetImportState(message.State, message.ActivityId, ShowActivityDetail, null);
            }
        }

        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            if (activityDataViewModel.LocalId == message.ActivityLocalId)
            {
                // A Success upload report is shown as Sending before it is converted to an import
                // state; other states pass through unchanged, and no activity id is passed.
                ActivitySendState activitySendState = message.State == ActivitySendState.Success ? ActivitySendState.Sending : message.State;
                screen.SetImportState(activitySendState.ToImportState(), String.Empty, ShowActivityDetail, Reupload);
            }
        }

        /// <summary>
        /// Returns the index of the first threshold above work/1000, or 10 when none is above it.
        /// For example, work 500000 gives 500, which reaches 0, 227.27 and 454.55 but not 681.82,
        /// so the result is 3. Negative work gives 0.
        /// </summary>
        private static int GetDifficulty(double work)
        {
            // Needed because every comparison with NaN is false, so without it the loop would fall
            // through and return 10.
            if (Double.IsNaN(work))
            {
                return 0;
            }
            double[] thresholdValues =
            {
                0.0,
                227.27272727272725,
                454.5454545454545,
                681.8181818181818,
                909.090909090909,
                1136.3636363636363,
                1818.181818181818,
                2272.7272727272725,
                2727.272727272727,
                3181.818181818181
            };

            for (int i = 0; i < thresholdValues.Length; i++)
            {
                if (work / 1000 < thresholdValues[i])
                {
                    return i;
                }
            }

            return thresholdValues.Length;
        }

        private static double GetAverageValue(RouteRider rider, SydenorAttribute attribute)
        {
            // Yields NaN when the rider has no buffer for the attribute, so a missing sensor shows
            // as NaN rather than 0.
            return rider.GetSamplesBuffer(attribute)?.Average ?? Double.NaN;
        }

        private static double GetMaxValue(RouteRider rider, SydenorAttribute attribute)
        {
            // Same missing-buffer rule as GetAverageValue, applied to the maximum.
            return rider.GetSamplesBuffer(attribute)?.Maximum ?? Double.NaN;
        }
    }
}
