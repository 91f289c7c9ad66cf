/*
 * Drives the workout detail screen: Set takes a workout, shows it with its recommended or default
 * route, then loads the user's past efforts and similar workouts from the same category. On
 * request, it starts training. Services are resolved in Awake, so Set and the public methods rely
 * on Awake having run first. Route state (routeId, routeDetail) is shared by SetRecommendedRoute,
 * the two route message handlers and the training start, which sends routeId with the workout id
 * and target FTP. A non-null startCancellationTokenSource marks a start in progress; it blocks
 * repeated starts and route-detail updates until it is released.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.FlashMessage;
using Sydenor.UI.Device;
using Sydenor.UI.Dialog;
using Sydenor.UI.Dialog.Marketing;
using PeldaRia.UI;
using Caliburn.Micro;
using Sydenor.Backend.AR;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.Common;
using Sydenor.UI.Training;
using Sydenor.UI.Workout.SelectRoute;
using Sydenor.UI.Workout.SelectWorkout;
using Sydenor.UI.Workout.Training;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    /// <summary>
    /// Route changes arrive asynchronously through the two IHandle methods, not as return values
    /// from the calls that trigger them.
    /// </summary>
    public class WorkoutDetailScreenController : BaseScreenController, IHandle<RouteSelectedMessage>,
        IHandle<RouteDetailRefreshedMessage>
    {
        private WorkoutManager workoutManager;
        private RouteManager routeManager;
        private IUserManager userManager;
        private ARManager arManager;
        private DeviceSetManager deviceSetManager;
        private ISignalRAppStateProvider signalRAppStateProvider;
        private SydenorComUrlProvider urlProvider;
        
        /// <summary>
        /// Fetched once in Awake and used for the username in SetWorkoutEfforts, while ShowRoute
        /// asks userManager again for the unit system.
        /// </summary>
        private UserData user;
        private WorkoutDetailScreenBase screen;
        private WorkoutData workout;
        /// <summary>
        /// Detail for routeId when known; null while waiting for a RouteDetailRefreshedMessage, or
        /// after falling back to the default route.
        /// </summary>
        private RouteDetailData routeDetail;
        
        /// <summary>
        /// Currently selected route id.
        /// </summary>
        private int routeId;

        /// <summary>
        /// Category id with similar workouts.
        /// -1 when categoryId is not set.
        /// </summary>
        private int categoryId;
        
        /// <summary>
        /// Target FTP for FTP-test workouts; -1 means none, both initially and after SetTargetFtp
        /// gets an invalid value.
        /// </summary>
        private int targetFtp = -1;

        /// <summary>
        /// Token to be canceled when workout start process should be canceled.
        /// </summary>
        private CancellationToken startCancellationToken;

        /// <summary>
        /// Source for token which is used when workout start process should be canceled.
        /// </summary>
        private CancellationTokenSource startCancellationTokenSource;

        public RouteInfoViewController RouteInfoViewController { get; set; }

        protected override void Awake()
        {
            base.Awake();
            
            workoutManager = IoC.Get<WorkoutManager>();
            userManager = IoC.Get<IUserManager>();
            routeManager = IoC.Get<RouteManager>();
            arManager = IoC.Get<ARManager>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
            screen = GetComponent<WorkoutDetailScreenBase>();
            urlProvider = IoC.Get<SydenorComUrlProvider>();

            user = userManager.GetUser();
            
            deviceSetManager.UpdateCrashReports();
        }

        /// <summary>
        /// Callers cannot await this async void method. The storing, workout display and route
        /// setup run before the first await, and the rest continues later. A null targetFtp is
        /// stored as -1, but the screen still receives the original nullable value.
        /// </summary>
        public async void Set(WorkoutData workout, int categoryId, int? targetFtp = null)
        {
            this.workout = workout;
            this.categoryId = categoryId;
            this.targetFtp = targetFtp ?? -1;
            
            screen.SetWorkout(workout, targetFtp);
            
            SetRecommendedRoute();
            
            // skip when similar workouts are not available
            if (categoryId == -1)
                return;
            
            // Efforts load before similar workouts are shown. The screen may close during the
            // await, so IsDestroyed is checked before touching it again.
            await SetWorkoutEfforts();
            if (IsDestroyed)
                return;
            
            SetSimilarWorkouts();
        }

        // Called from screen when workout card is selected.
        public void ChangeWorkout(WorkoutData workout)
        {
            // remove current screen
            // detail view creates stack of little depth, it shouldn't be very long
            ScreensController.Pop();
            
            // Popping first keeps the stack from growing. The replacement gets the same categoryId
            // but no target FTP, so its Set stores -1.
            var newScreen =
                UIScreen.CreateScreen<WorkoutDetailScreenBase, WorkoutDetailScreenDesktop,
                    WorkoutDetailScreenMobile, WorkoutDetailScreenDesktop>();
            
            newScreen.Controller.Set(workout, categoryId);
            
            ScreensController.Push(newScreen);
        }

        // Called when user click primary button on limited access dialog.
        public void LimitedAccessDialogOnPrimaryButtonClick(MarketingDialogBase dialog)
        {
            ShowSubscriptionWebPage();
        }

        /// <summary>
        /// Prefers the authenticated checkout URL; any exception while getting it falls back to the
        /// public checkout URL, so a page still opens.
        /// </summary>
        private async void ShowSubscriptionWebPage()
        {
            try
            {
                var url = await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.SubscriptionCheckout);
                UIUtils.OpenUrl(url);
            }
            catch
            {
                var url = urlProvider.GetPublicUrl(SydenorComPublicUrl.SubscriptionCheckout);
                UIUtils.OpenUrl(url);
            }
        }
        
        private void SetSimilarWorkouts()
        {
            var workouts = workoutManager.GetCategoryItems(categoryId, out var _).ToList();
            
            // remove self from list, it's useless
            workouts.RemoveAll(w => w.Id == workout.Id);
            
            // Every entry sharing the current workout's Id has been removed, not only the first
            // one.
            screen.SetSimilarWorkouts(workouts);
        }

        private async Task SetWorkoutEfforts()
        {
            // The screen can be destroyed while this awaits, in which case the result is dropped.
            var efforts = await workoutManager.GetWorkoutEfforts(workout.Id, user.Username);
            
            if (IsDestroyed)
                return;

            screen.SetWorkoutEfforts(efforts);
        }
        
        private void ShowDefaultRecommendedRoute()
        {
            var route = WorkoutManager.GetDefaultRecommendedRoute();
            ShowRoute(route, false);
        }
        
        private void ShowRoute(RouteInfoData route, bool isSelectedRoute)
        {
            // isSelectedRoute is true only for routes picked through RouteSelectedMessage.
            RouteInfoViewController.SetRoute(route, userManager.GetUser().UnitSystem, isSelectedRoute);
        }
        
        private void SetRecommendedRoute()
        {
            // RecommendedRouteId 0 means no recommendation, so the default route id and its info
            // are used instead.
            if (workout.RecommendedRouteId == 0)
            {
                // no recommended route is set
                routeId = WorkoutManager.GetDefaultRecommendedRouteId();
                ShowDefaultRecommendedRoute();
            }
            else
            {
                // valid recommended route exists
                routeId = workout.RecommendedRouteId;
                // routeId is set before the lookup so a later RouteDetailRefreshedMessage can be
                // matched against it.
                routeDetail = routeManager.GetRouteDetail(routeId);
                if (routeDetail != null)
                {
                    ShowRoute(routeDetail.RouteInfo, false);
                }
                else
                {
                    // The progress stays until Handle(RouteDetailRefreshedMessage) arrives for
                    // this routeId; cancelling it closes the whole screen.
                    ShowProgress(CancelLoadDetail);
                    SetProgressLabel(I18n.Workout.Get("loadingWorkout"));
                }
            }
        }

        public void SetTargetFtp(int targetFtp)
        {
            // A valid value rebuilds the workout as an FTP test for that target and refreshes the
            // screen. An invalid one sets the target to -1 and shows an error, but keeps the
            // previously built workout.
            if (UserData.MmdFtp.IsValid(targetFtp))
            {
                this.targetFtp = targetFtp;
                workout = WorkoutManager.CreateFtpTest(workout.Id, targetFtp);

                screen.ShowTargetFtpErrorMessage(false);
                screen.SetWorkout(workout, targetFtp);
                return;
            }

            this.targetFtp = -1;
            screen.ShowTargetFtpErrorMessage(true);
        }

        public void ChangeRoute()
        {
            // Only pushes the route picker; routeId changes later, only when a
            // RouteSelectedMessage with the WorkoutRoute context is handled.
            var screen = UIScreen.CreateScreen<SelectRouteScreenBase, SelectRouteScreenDesktop,
                SelectRouteScreenBase, SelectRouteScreenDesktop>();
            
            ScreensController.Push(screen);
        }
        
        private void ShowDevicesScreen(bool startWorkoutAfter)
        {
            // skip autoscan screen when some device is already paired
            if (deviceSetManager.DeviceSet.SourceDevices.Any())
            {
                // With any paired source device, the paired-devices screen is pushed and
                // startWorkoutAfter is not passed on.
                ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(SportProfile.Cycling,
                    BuildConfig.IsLorvavoApp, false));
                return;
            }

            var autoscanScreen = UIRect.Create<AutoscanScreen>();

            if (startWorkoutAfter)
            {
                var autoscanScreenController = autoscanScreen.GetController<AutoscanScreenController>();
                // The callback reruns the whole start check, including device readiness.
                autoscanScreenController.StartTrainingAction = async () => await CheckAndShowWorkoutTrainingScreen();
                autoscanScreenController.CallerActionType = AutoscanStartFromType.StartTraining;
            }
            
            ScreensController.Push(autoscanScreen);
        }
        
        private void CancelStart()
        {
            // Does nothing when no start is running. If the prepare call throws
            // OperationCanceledException on this token, CheckAndShowWorkoutTrainingScreen only
            // logs it.
            startCancellationTokenSource?.Cancel();
        }
        
        private void CancelLoadDetail()
        {
            // Cancelling the route-detail wait closes the screen rather than falling back to the
            // default route.
            screen.Close();
        }

        private void ReleaseStartCancellationTokenSource()
        {
            log.Info("Releasing token");
            
            // Setting the source to null ends the start-in-progress state that the repeated-start
            // guard and the route-detail handler check.
            startCancellationTokenSource?.Dispose();
            startCancellationTokenSource = null;
            startCancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// Public and awaitable so the autoscan callback can rerun it. Devices are checked before
        /// any state is created. The token source is set before the first await, so a second tap
        /// returns early. The SignalR training state is started before preparing and ended on every
        /// path that pushes no training screen.
        /// </summary>
        public async Task CheckAndShowWorkoutTrainingScreen()
        {
            // check devices first	
            if (!deviceSetManager.DeviceSet.ReadyForTraining)
            {
                ShowDevicesScreen(true);
                return;
            }

            // multiple start tap protection
            if (startCancellationTokenSource != null)
            {
                log.Warn("Tries to run workout training again");
                return;
            }

            startCancellationTokenSource = new CancellationTokenSource();
            startCancellationToken = startCancellationTokenSource.Token;
                  
            // show progress
            ShowProgress(CancelStart);
            SetProgressLabel(I18n.Dashboard.Get("loadingProgressLabel"));
                
            // perform training prepare preparations
            var prepareSettings = new TrainingPrepareSettingsData()
            { 
                WorkoutId = workout.Id,
                TargetFtp = targetFtp,
                RouteId = routeId
            };
            
            signalRAppStateProvider.StartTrainingSessionState(prepareSettings);
            
            TrainingScreenSettings trainingSettings = null;
            
            try
            {
                // Subscription and enter-training errors get their own UI, cancellation is only
                // logged, and any other failure is logged and shown as a generic message.
                trainingSettings = await new WorkoutTrainingPrepareController(BuildConfig, userManager, routeManager,
                    arManager, workoutManager)
                    .CheckAndPrepareTrainingSettings(prepareSettings, EnterWorkoutProgressHandler, startCancellationToken);
            }
            catch (SubscriptionException subscriptionException)
            {
                screen.ShowLimitedAccessDialog(subscriptionException.LimitedAccessType);
            }
            catch (EnterTrainingOrWatchException enterTrainingOrWatchException)
            {
                WorkoutFlashMessageFactory.CreateError(enterTrainingOrWatchException.LocalizedDescription).Show();
            }
            catch (OperationCanceledException)
            {
                log.Info("Start training canceled or timed out");
            }
            catch (Exception e)
            {
                // training can not be started
                log.Error(e, "Training start failed");
                WorkoutFlashMessageFactory.CreateError(I18n.Dashboard.Get("startTrainingFailedUnknownReasonErrorMessage")).Show();
            }
            finally
            {
                // Runs on success and failure alike, so the guard is released and the progress
                // hidden before the screen is created or the SignalR state ended.
                ReleaseStartCancellationTokenSource();
                HideProgress();
            }
            
            // trainingSettings stays null after any caught exception, so every failed or cancelled
            // start ends here.
            if (trainingSettings == null)
            {
                // end state, if training is not right to start
                signalRAppStateProvider.EndTrainingSessionState();
                return;
            }
            
            try
            {
                // training can continue
                var trainingScreen = UIScreen
                    .CreateScreen<WorkoutTrainingScreenBase, WorkoutTrainingScreenDesktop, WorkoutTrainingScreenBase,
                        WorkoutTrainingScreenDesktop>();

                trainingScreen.Controller.Initialize(trainingSettings);

                ScreensController.Push(trainingScreen);
            }
            catch (Exception e)
            {
                log.Error(e, "Training start failed to create and init screen");
                // Creating or initializing the screen can still throw after a successful prepare,
                // so the SignalR state is ended here too.
                signalRAppStateProvider.EndTrainingSessionState();
                WorkoutFlashMessageFactory.CreateError(I18n.Dashboard.Get("startTrainingFailedUnknownReasonErrorMessage")).Show();
            }
        }
        
        private void EnterWorkoutProgressHandler(TrainingPrepareProgressState state, float value)
        {
            var progressLabel = TrainingPrepareController.TrainingPrepareProgressToLocalizedString(state, value);
            // A null label leaves the previous progress text in place.
            if (progressLabel == null) 
                return;
            
            // set progress label
            SetProgressLabel(progressLabel);
        }
        
        private void ShowProgress(Action cancelAction)
        {
            screen.ShowLoadingIndicator(null, cancelAction);
        }

        private void HideProgress()
        {
            screen.HideLoadingIndicator();
        }
        
        private void SetProgressLabel(string label)
        {
            screen.SetLoadingIndicatorMessage(label);
        }

        // Called when user selects route in workout route context.
        public void Handle(RouteSelectedMessage message)
        {
            // Messages from other selection contexts are ignored.
            if (!IsDestroyed && message != null
                             && message.Context == RouteSelectionContext.WorkoutRoute)
            {
                // routeId changes even when RouteInfo is null, so the next start uses the new
                // route while the shown route stays unchanged.
                routeId = message.RouteId;
                var routeInfo = message.RouteInfo;

                if (routeInfo != null)
                {
                    // route already downloaded
                    ShowRoute(routeInfo, true);
                }
            }
        }

        // Called when API with recommended route detail returns.
        public void Handle(RouteDetailRefreshedMessage message)
        {
            // ignore during workout training preparations in case that
            // user navigated to the previous screen meanwhile
            if (IsDestroyed || startCancellationTokenSource != null)
                return;
            
            // A reply for any other route, such as one replaced by a later selection, is ignored.
            if (message == null || message.RouteId != routeId)
                return;
            
            HideProgress();
            
            // show default route if recommended route is not available
            if (message.RouteDetail == null)
            {
                // Clears the cached detail and uses the default route, like the RecommendedRouteId
                // 0 path in SetRecommendedRoute.
                routeId = WorkoutManager.GetDefaultRecommendedRouteId();
                routeDetail = null;
                ShowDefaultRecommendedRoute();
                return;
            }

            routeDetail = message.RouteDetail;
            ShowRoute(routeDetail.RouteInfo, false);
        }
    }
}
