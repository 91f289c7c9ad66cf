/*
 * Runs the dashboard screen. Awake resolves shared managers from Caliburn.Micro's IoC container,
 * Start and OnAppear fill the view, and Update polls every frame to start the tutorial, request
 * location permission and refresh online races. Changing the sport profile updates, in order, the
 * user settings, the device set, the route manager and the views. Route, workout, spectator and
 * trial-challenge starts all run through CheckAndShowTrainingScreen or
 * CheckAndShowWorkoutTrainingScreen. Both share one cancellation source, so only one start can be
 * prepared at a time, and both wrap the work in a progress indicator and a SignalR
 * training-session state. Caliburn message handlers react to user, career, route-detail,
 * companion-app, deep-link and in-app-message events.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.Extensions;
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.ChangeRoute;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Menu;
using Sydenor.UI.UserProfile;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Event;
using PeldaRia.UI.Dialogs;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.Storage;
using Sydenor.UI.Dashboard.Event;
using Sydenor.Backend.Utils;
using Sydenor.Backend;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Braze;
using Sydenor.UI.Braze.Data;
using Sydenor.UI.Common;
using Sydenor.UI.Device.TireSize;
using Sydenor.UI.Workout.SelectWorkout;
using Sydenor.UI.Workout.Training;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using UnityEngine;
using UnityEngine.Events;
using Sydenor.UI.Dialog.Marketing;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.LorvaVo;
using Sydenor.UI.Map;
using UnityEngine.Serialization;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.AR;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route.Extensions;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.UI.Dashboard.RideModeSelection;
using Sydenor.UI.Dashboard.VirtualPartners;
using Sydenor.UI.Utils;
using Sydenor.Backend.Monitoring.Messages;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.UI.Spectator;
using Sydenor.UI.Training;

namespace Sydenor.UI.Dashboard
{ 
/// <summary>
/// Receives nine message types through Caliburn.Micro's IHandle interface. Four of the handlers
/// (career levels, user, route detail and online-race selection) return early once IsDestroyed is
/// set; the rest act without that check.
/// </summary>
public class DashboardScreenController : BaseScreenController
    ,IHandle<UserRefreshedMessage>
    ,IHandle<RouteDetailRefreshedMessage>
    ,IHandle<MonitoringSelectOnlineRaceMessage>
    ,IHandle<CareerLevelsRefreshedMessage>
    ,IHandle<BrazeInAppMessageReceivedMessage>
    ,IHandle<CompAppConnectionMessage>
    ,IHandle<CompAppActionMessage<CompAppStartTrainingSessionAction>>
    ,IHandle<CompAppActionMessage<CompAppStartWorkoutAction>>
    , IHandle<BaseSydenorDeepLinkMessage>
    {
        /// <summary>
        /// The value is in seconds. Update reloads the online races on the first frame after more
        /// than 900 s have passed since LastRefreshOnlineRacesAttempt. OnAppear and OnFocus can
        /// refresh sooner, and each of those calls resets the timer.
        /// </summary>
        private const float OnlineRacesAutoRefreshInterval = 900;       // 15 minutes

        private const float LiveRidersAutoRefreshInterval = 5 * 60;     // 5 minutes

        /// <summary>
        /// Update restarts server time synchronization once EventManager reports that the current
        /// synchronization expires in less than ten minutes. The check runs only while an online
        /// races controller is attached.
        /// </summary>
        private static readonly TimeSpan SyncTimeRefreshTrigger = TimeSpan.FromMinutes(10);
        
        /// <summary>
        /// The minimum gap, in seconds, between two CheckLocationPermission calls from Update. It
        /// is measured from lastPermissionCheck, which CheckLocationPermission sets at its start.
        /// </summary>
        private const float LocationPermissionCheckInterval = 1;     // 1 second

        private IUserManager userManager;
        private RouteManager routeManager;
        private ARManager arManager;
        private IOnboardingManger onboardingManger;
        private CareerManager careerManager;
        private SydenorComUrlProvider urlProvider;
        private WorkoutManager workoutManager;
        private ISignalRAppStateProvider signalRAppStateProvider;
        private DeepLinkProcessor deepLinkProcessor;
        private ILiveSegmentManager liveSegmentManager;
        private MiscApiManager miscApiManager;
        private ITrialChallengeManager trialChallengeManager;
        private IapSubscriptionManager iapSubscriptionManager;
        private DeviceSetManager deviceSetManager;
        private EventManager eventManager;
        private InAppSubscriptionPurchaseAnalytics inAppSubscriptionPurchaseAnalytics;
        private PlatformMethods platformMethods;
        /// <summary>
        /// Holds the location-permission warning while it is on screen. CheckLocationPermission
        /// treats a non-null value as "already shown", so the one-second polling never stacks a
        /// second message, and it hides and clears the field once permission is granted.
        /// </summary>
        private UIFlashMessage permissionFlashMessage;

        /// <summary>
        /// Set by TutorialCompleted and cleared by StartDashboardTutorial. InitTutorial reads it
        /// each frame so that a finished tutorial is neither created again nor reactivated during
        /// this session.
        /// </summary>
        private bool tutorialFinished;
        /// <summary>
        /// Makes sure Update asks for location permission only once, on the first frame where the
        /// dashboard layout is complete.
        /// </summary>
        private bool locationPermissionRequested;

        /// <summary>
        /// The id of the route last passed to SetRoute; it stays 0 until SetRoute runs. Start,
        /// watch and virtual-partner actions read it, and the route-detail handler uses it to
        /// ignore refreshes for other routes.
        /// </summary>
        private int routeId;
        /// <summary>
        /// The route detail last given to the map. OnAppear restores the map from it,
        /// CheckAndShowTrainingScreen overwrites it with the prepared route, and the route-detail
        /// handler reads it to decide whether a failed refresh still needs an error message.
        /// </summary>
        private RouteDetailData lastRouteDetail;

        private CancellationToken startCancellationToken;
        /// <summary>
        /// Non-null only while a start is being prepared. It therefore acts as a gate that rejects
        /// a second start, it is cancelled by CancelStart from the progress indicator, and
        /// ReleaseStartCancellationTokenSource disposes and clears it in the finally blocks of both
        /// start methods.
        /// </summary>
        private CancellationTokenSource startCancellationTokenSource;

        private TimeSpan lastPermissionCheck = TimeSpan.Zero;
        
        /// <summary>
        /// Written by RefreshOnlineRaces just before each load, so the interval in Update counts
        /// from the last attempt and not from a successful load.
        /// </summary>
        public TimeSpan LastRefreshOnlineRacesAttempt { get; set; }

        public TimeSpan LastRefreshLiveRidersAttempt { get; set; }
        
        /// <summary>
        /// Found in the scene during Start, so it is null before Start has run.
        /// CanDisplayProductNews returns false while it is null.
        /// </summary>
        public BrazeController BrazeController { get; private set; }

        public RouteDashboardViewController RouteDashboardController { get; set; }

        public Action OnVirtualPartnersScreenClose { get; set; }

        /// <summary>
        /// Only Cycling and Running are accepted. Setting the current value again does nothing, so
        /// settings are not saved again and the route selection is not published again. A new value
        /// is pushed to the user settings, the device set, the route manager and the views, and
        /// then online races and navigation are refreshed.
        /// </summary>
        public override SportProfile SelectedSportProfile
        {
            get => selectedSportProfile;
            set
            {
                if (selectedSportProfile == value)
                {
                    return;
                }

                log.Info($"Change sport to: {value} - start");

                // The switch validates and assigns in one step. An unknown profile throws before
                // selectedSportProfile changes, so none of the updates below run and the old
                // profile stays active.
                selectedSportProfile = value switch
                {
                    SportProfile.Cycling => value,
                    SportProfile.Running => value,
                    _ => throw new ArgumentOutOfRangeException(nameof(SelectedSportProfile), value, null)
                };

                // The user settings are updated first. The route update then reads that profile's
                // selected route from the settings and publishes a RouteSelectedMessage, and
                // UpdateViews runs last so the views see all of these changes.
                UpdateUserManager(selectedSportProfile);
                UpdateDeviceSetManager(selectedSportProfile);
                UpdateRouteManager(selectedSportProfile);
                UpdateViews();

                // Reloads the race list for the new profile, but only when the races panel
                // controller has been attached.
                if (OnlineRacesDashboardViewController != null)
                {
                    OnlineRacesDashboardViewController.SynchronizeTimeOrLoad();
                }

                // Navigation is refreshed only once a route dashboard controller has been
                // assigned.
                if (RouteDashboardController != null)
                {
                    View.UpdateNavigation();
                }
            }
        }

        public RouteMapController Map { get; private set; }
        
        public DashboardScreenBase View { get; private set; }
        
        public EventsDashboardViewController OnlineRacesDashboardViewController { get; set; }

        
        /// <summary>
        /// All of these must hold: a supported Braze controller exists, no tutorial is active, the
        /// user has completed the dashboard tutorial, the view is on top, no progress indicator is
        /// showing and no product news is already displayed. For example, while a training start
        /// shows its progress indicator, a newly received in-app message waits for a later
        /// CheckNewInAppMessage call.
        /// </summary>
        public bool CanDisplayProductNews
        {
            get
            {
                if (BrazeController == null || !BrazeController.IsBrazeSupported)
                {
                    return false;
                }
                
                // The first operand relies on the Tutorial type's conversion to bool to test
                // whether a tutorial object is present before its Active flag is read.
                return !(View.Tutorial && View.Tutorial.Active) && userManager.GetUser().DashboardTutorialCompleted &&
                       View.IsOnTop && !View.IsProgressIndicatorDisplayed &&
                       !View.IsProductNewsViewDisplayed;
            }
        }
        
        /// <summary>
        /// Ignores dialogs whose view model is not a ProductNewsDialogViewModel. If the primary
        /// action URI is a deep link the processor supports, it is handled inside the app; any
        /// other URI is opened as an external URL. The click is logged with Braze even when the
        /// button has no URI.
        /// </summary>
        public void ProductNewsDialogOnPrimaryButtonClick(MarketingDialogBase dialog)
        {
            if (dialog.ViewModel is ProductNewsDialogViewModel viewModel)
            {
                var url = viewModel.PrimaryButton.ActionUri;

                if (url != null)
                {
                    if (deepLinkProcessor.IsSupportedDeepLink(url))
                    {
                        deepLinkProcessor.ProcessDeepLink(url);
                    }
                    else
                    {
                        UIUtils.OpenUrl(url);
                    }
                }

                BrazeController.LogInAppMessageButtonClick(viewModel.InAppMessage, viewModel.InAppMessage.GetPrimaryButton());
            }
        }

        /// <summary>
        /// Works like the primary handler but uses the secondary button's URI, and it logs the
        /// secondary button for the click.
        /// </summary>
        public void ProductNewsDialogOnSecondaryButtonClick(MarketingDialogBase dialog)
        {
            if (dialog.ViewModel is ProductNewsDialogViewModel viewModel)
            {
                var url = viewModel.SecondaryButton.ActionUri;
                
                if (url != null)
                {
                    if (deepLinkProcessor.IsSupportedDeepLink(url))
                    {
                        deepLinkProcessor.ProcessDeepLink(url);
                    }
                    else
                    {
                        UIUtils.OpenUrl(url);
                    }
                }
                BrazeController.LogInAppMessageButtonClick(viewModel.InAppMessage, viewModel.InAppMessage.GetSecondaryButton());
            }
        }

        /// <summary>
        /// Closing the dialog removes its in-app message from the BrazeController. The button
        /// handlers above only log clicks and leave the removal to this handler.
        /// </summary>
        public void ProductNewsDialogOnClosed(MarketingDialogBase dialog)
        {
            if (dialog.ViewModel is ProductNewsDialogViewModel viewModel)
            {
                BrazeController.RemoveInAppMessage(viewModel.InAppMessage);
            }
        }

        /// <summary>
        /// The limited-access dialog goes straight to the web checkout, not to the platform store
        /// dialog that ShowSubscriptionByPlatform can open.
        /// </summary>
        public void LimitedAccessDialogOnPrimaryButtonClick(MarketingDialogBase dialog)
        {
            ShowSubscriptionWebPage();
        }

        /// <summary>
        /// Resolves the services every other method uses, so it must run before Start and before
        /// any message handler. Map is searched in the whole scene, not on this object, and later
        /// code uses it without null checks, so the scene needs a RouteMapController.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("dashboard");

            userManager = IoC.Get<IUserManager>();
            routeManager = IoC.Get<RouteManager>();
            arManager = IoC.Get<ARManager>();
            onboardingManger = IoC.Get<IOnboardingManger>();
            careerManager = IoC.Get<CareerManager>();
            liveSegmentManager = IoC.Get<ILiveSegmentManager>();
            iapSubscriptionManager = IoC.Get<IapSubscriptionManager>();
            deviceSetManager = IoC.Get<DeviceSetManager>();

            View = GetComponent<DashboardScreenBase>();

            Map = FindObjectOfType<RouteMapController>();
            
            eventManager = IoC.Get<EventManager>();
            platformMethods = IoC.Get<PlatformMethods>();

            urlProvider = IoC.Get<SydenorComUrlProvider>();
            
            workoutManager = IoC.Get<WorkoutManager>();
            
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();

            deepLinkProcessor = IoC.Get<DeepLinkProcessor>();

            miscApiManager = IoC.Get<MiscApiManager>();
            
            trialChallengeManager = IoC.Get<ITrialChallengeManager>();

            // Crash metadata starts out marked as not training. The device set manager then
            // refreshes its crash-report data, the same call UpdateDeviceSetManager makes after a
            // profile change.
            loggingManager.SetUserMetadata("training", "NO");
            deviceSetManager.UpdateCrashReports();

            // Built here instead of taken from IoC, so each dashboard instance keeps its own
            // analytics object. PurchaseSubscription fills it in and sends it.
            inAppSubscriptionPurchaseAnalytics = new InAppSubscriptionPurchaseAnalytics(IoC.Get<IAnalyticEventManager>());
        }

        protected override void Start()
        {
            base.Start();

            // Runs before the view is filled, so SetUserData below already shows any gender or
            // unit change this sync saves.
            UpdateLorvavoUserData();

            arManager.LoadJerseys();

            // The map calls OnMapLoaded when loading finishes; that callback fades the background
            // only on the training tab.
            Map.MapLoadedAction = OnMapLoaded;

            View.ShowRouteDashboard(false);

            // prepare content
            View.SetUserData(userManager.GetUser());
            View.SetSubscription(userManager.GetUser().Subscription, TgManager.TgSubscriptionStatus);
            View.SetCareerData(careerManager.GetCurrentMainLevel(), GetCareerLevel());

            // Layout of user view is not valid because of async nature of texture loading. 
            // Layout of this view is forced after loading of user texture
            View.LayoutUserViewChildrenIfNeeded();

            // Toggle index 0 stands for Cycling and 1 for Running, the same mapping
            // EnsureCyclingDashboard uses when it selects index 0. Any other profile throws here.
            if (View.SportProfileToggleBar != null)
            {
                switch (SelectedSportProfile)
                {
                    case SportProfile.Cycling:
                        View.SportProfileToggleBar.SelectedIndex = 0;
                        break;
                    case SportProfile.Running:
                        View.SportProfileToggleBar.SelectedIndex = 1;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            // The BrazeController is looked up here, after Awake, so the check right after it is
            // the first point where product news can appear.
            BrazeController = FindObjectOfType<BrazeController>();
            
            CheckNewInAppMessage();
        }

        /// <summary>
        /// The flag is set before the await, so InitTutorial in Update does not revive the tutorial
        /// while the save is in progress. On mobile, the route dashboard scroll is reset as the
        /// tutorial ends.
        /// </summary>
        public async void TutorialCompleted()
        {
            tutorialFinished = true;

            if (View is DashboardScreenMobile)
            {
                ((DashboardScreenMobile)View).ResetRouteDashboardScroll();
            }

            // The in-app message check waits for this save because CanDisplayProductNews requires
            // the user's DashboardTutorialCompleted flag.
            await onboardingManger.SaveDashboardTutorialCompleted();
            
            CheckNewInAppMessage();
        }
        
        /// <summary>
        /// Runs only in the Lorvavo build. It copies gender and unit system from TgManager into the
        /// stored user data. The callback returns true only when at least one of the two fields
        /// actually changed.
        /// </summary>
        private void UpdateLorvavoUserData()
        {
            if (!BuildConfig.IsLorvavoApp)
            {
                return;
            }
            
            userManager.SaveIf(data =>
            {
                bool changed = false;
                
                if (data.Gender != TgManager.UserGender())
                {
                    data.Gender = TgManager.UserGender();
                    changed = true;
                }

                if (data.UnitSystem != TgManager.UserUnits())
                {
                    data.UnitSystem = TgManager.UserUnits();
                    changed = true;
                }

                return changed;
            });
        }

        /// <summary>
        /// When pushed is true, only the base handler runs. Otherwise the dashboard reloads online
        /// races, resets desktop navigation, refreshes user, subscription and career data, resets
        /// challenges on cycling, redraws itself, restores the map and checks for an in-app
        /// message.
        /// </summary>
        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);

            if (pushed)
            {
                return;
            }

            RefreshOnlineRaces();

            if (View is DashboardScreenDesktop)
            {
                ((DashboardScreenDesktop)View).Navigation.Deselect();
                ((DashboardScreenDesktop)View).UpdateNavigation();
            }

            View.SetUserData(userManager.GetUser());
            View.SetSubscription(userManager.GetUser().Subscription, TgManager.TgSubscriptionStatus);
            View.SetCareerData(careerManager.GetCurrentMainLevel(), GetCareerLevel());
            
            if (SelectedSportProfile == SportProfile.Cycling)
            {
                View.ResetChallenges();
            }
            
            View.RefreshDashboardView();
            // This call ignores the selected tab, unlike SetRouteDetail. Because
            // CheckAndShowTrainingScreen stores the prepared route in lastRouteDetail, the map
            // shows that route after a started ride closes.
            Map.SetData(lastRouteDetail);

            CheckNewInAppMessage();
        }

        /// <summary>
        /// Gaining focus refreshes online races and resets the 900 s auto-refresh timer.
        /// </summary>
        public override void OnFocus (bool focused)
        {
            base.OnFocus(focused);
            
            if (focused)
            {
                RefreshOnlineRaces();
            }
        }

        protected void Update()
        {
            // Called every frame. Creating the tutorial and activating it happen on two separate
            // frames; see InitTutorial.
            InitTutorial();

            // Waits for a complete layout, then asks for location permission only once per
            // controller.
            if (!locationPermissionRequested && View.DashboardLayoutComplete)
            {
                platformMethods.AskLocationPermission();
                locationPermissionRequested = true;
            }
            
            if (OnlineRacesDashboardViewController != null)
            {
                // Example: if the last attempt happened at 100 s, the next automatic refresh
                // happens on the first frame after 1000 s.
                if ((Clock.SecondsSince(LastRefreshOnlineRacesAttempt) > OnlineRacesAutoRefreshInterval))
                {
                    RefreshOnlineRaces();
                }

                if (eventManager.ServerTimeSynchronizationExpiresIn < SyncTimeRefreshTrigger)
                {
                    eventManager.StartServerTimeSynchronization();
                }
            }

            // ShouldCheckLocationPermission decides whether the platform needs polling at all. The
            // one-second interval limits how often the check runs while the view is active.
            if (View.ActiveInHierarchy && platformMethods.ShouldCheckLocationPermission() &&
                Clock.SecondsSince(lastPermissionCheck) > LocationPermissionCheckInterval)
            {
                CheckLocationPermission();
            }
        }

        public void ShowMenu()
        {
            var screen = UIRect.Create<MenuScreen>();
            ScreensController.Push(screen);
        }

        /// <summary>
        /// Fades the background to fully transparent over 0.5 s so the loaded map shows through. On
        /// the races tab the background is left as it is.
        /// </summary>
        protected void OnMapLoaded()
        {
            // Index 0 is the training tab and index 1 the online races tab, matching
            // SetRouteDetail and the race-selection handlers.
            if (View.TrainingTypeToggleBar.SelectedIndex == 0)
            {
                Color color = View.BackgroundImage.Color;
                color.a = 0.0f;
                View.BackgroundImage.SetColorAnimated(color, 0.5f, null);
            }
        }

        public float GetUIScale()
        {
            UserSettingsData settingsData = userManager.GetSettings();
            return settingsData.UIScale;
        }
        
        /// <summary>
        /// CreateScreen takes the base type and the platform variants; this screen reuses its
        /// desktop variant in the last slot.
        /// </summary>
        public void ShowChangeRoute()
        {
            var screen = UIScreen.CreateScreen<ChangeRouteScreenBase, ChangeRouteScreenDesktop, ChangeRouteScreenMobile, ChangeRouteScreenDesktop>();
            ScreensController.Push(screen);
        }

        public void ShowWorkouts()
        {
            var screen = UIScreen.CreateScreen<SelectWorkoutScreenBase, SelectWorkoutScreenDesktop, SelectWorkoutScreenMobile, SelectWorkoutScreenDesktop>();
            ScreensController.Push(screen);
        }
        
        /// <summary>
        /// This public entry opens the device screens without continuing into a training start
        /// afterwards.
        /// </summary>
        public void ShowDevicesScreen()
        {
            ShowDevicesScreen(false, null);
        }

        /// <summary>
        /// A null message means nothing is pending, and nothing is shown. The impression is logged
        /// right after the dialog is shown.
        /// </summary>
        private void ShowInAppMessageDialog(InAppMessageData data)
        {
            if (data == null)
            {
                return;
            }
            
            var viewModel = new ProductNewsDialogViewModel(data);
                
            View.ShowProductNewsDialog(viewModel);
            BrazeController.LogInAppMessageImpression(viewModel.InAppMessage);
        }

        /// <summary>
        /// Does nothing in the Lorvavo build. The first branch creates the tutorial once, when the
        /// user has not completed it, none exists yet, it has not finished this session and the
        /// layout is complete. On a later frame, the second branch activates the inactive tutorial
        /// and moves it to its first step.
        /// </summary>
        private void InitTutorial()
        {
            if (BuildConfig.IsLorvavoApp)
            {
                return;
            }

            if (!userManager.LoggedUserInfo().DashboardTutorialCompleted &&
                View.Tutorial == null && !tutorialFinished && View.DashboardLayoutComplete)
            {
                View.InitTutorial();

                // The view is marked dirty and laid out at once, so the content added by
                // InitTutorial is positioned before the next frame activates it.
                View.NeedsLayoutChildren = true;
                View.LayoutChildrenIfNeeded();
            }
            else if (View.Tutorial != null && !View.Tutorial.Active && !tutorialFinished)
            {
                // This branch also reactivates a tutorial that became inactive while
                // tutorialFinished is still false.
                View.Tutorial.Active = true;
                View.Tutorial.Controller.NextStep();
            }
        }
        
        /// <summary>
        /// The callback returns false when the stored profile already matches, and true after it
        /// writes the new one.
        /// </summary>
        private void UpdateUserManager(SportProfile profile)
        {
            userManager.SaveIf(s =>
            {
                if (s.SelectedSportProfile == profile)
                {
                    return false;
                }

                s.SelectedSportProfile = profile;
                return true;
            });
        }

        /// <summary>
        /// Switches the device set to the profile and refreshes crash-report data, the same call
        /// Awake makes.
        /// </summary>
        private void UpdateDeviceSetManager(SportProfile profile)
        {
            deviceSetManager.ActiveSportProfile = profile;
            deviceSetManager.UpdateCrashReports();
        }

        private void UpdateRouteManager(SportProfile profile)
        {
            routeManager.ActiveSportProfile = profile;
            ChangeSelectedRoute(profile);
        }

        /// <summary>
        /// The local routeId hides the field of the same name, and this method leaves the field
        /// unchanged.
        /// </summary>
        private void ChangeSelectedRoute(SportProfile profile)
        {
            int routeId = userManager.GetSettings().GetSelectedRouteId(profile);
            // A stored id of zero or less counts as "no selection". For example, if the settings
            // return 0 for Running, the default Running route id is published instead.
            routeId = routeId <= 0 ? DefaultRoute.GetDefaultRouteId(profile) : routeId;

            // Published with the DashboardRoute selection context and a null third argument,
            // through the messenger's UI-thread publish.
            messenger.PublishOnUIThread(new RouteSelectedMessage(routeId, profile, null, RouteSelectionContext.DashboardRoute));
        }

        /// <summary>
        /// Re-applies the subscription, rebuilds the current-values view and refreshes the
        /// dashboard and the training-type toggle for the new sport profile.
        /// </summary>
        private void UpdateViews()
        {
            View.SetSubscription(userManager.GetUser().Subscription, TgManager.TgSubscriptionStatus);
            View.CreateCurrentValuesView();
            View.UpdateDashboardView();
            View.UpdateTrainingTypeToggle();
        }
        
        /// <summary>
        /// Running always opens the paired-devices screen. Cycling opens it when at least one
        /// source device is paired, and otherwise opens autoscan. Only the autoscan path can resume
        /// a training start.
        /// </summary>
        private void ShowDevicesScreen(bool startTrainingAfter, TrainingPrepareSettingsData trainingPrepareSettings = null)
        {
            if (SelectedSportProfile == SportProfile.Running)
            {
                ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(
                    SportProfile.Running, 
                    BuildConfig.IsLorvavoApp, 
                    false));
            }
            else
            {
                if (deviceSetManager.DeviceSet.SourceDevices.Any())
                {
                    ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(
                        SportProfile.Cycling, 
                        BuildConfig.IsLorvavoApp, 
                        false));
                }
                else
                {
                    var autoscanScreen = UIRect.Create<AutoscanScreen>();
                    var autoscanScreenController = autoscanScreen.GetController<AutoscanScreenController>();

                    if (startTrainingAfter)
                    {
                        autoscanScreenController.StartTrainingAction = () =>
                        {
                            CheckAndShowTrainingScreen(trainingPrepareSettings);
                        };

                        // When startTrainingAfter is true, trainingPrepareSettings must be
                        // non-null, because its Tutorial flag is read here to pick the caller
                        // type.
                        autoscanScreenController.CallerActionType = trainingPrepareSettings.Tutorial 
                            ? AutoscanStartFromType.AutoscanFromTutorialTraining
                            : AutoscanStartFromType.AutoscanFromRoute;
                    }
                    else
                    {
                        // Opened from the plain devices entry, so autoscan is told that the user
                        // only wants to connect a sensor.
                        autoscanScreenController.CallerActionType = AutoscanStartFromType.ConnectSensor;
                    }

                    ScreensController.Push(autoscanScreen);
                }
            }
        }
        
        /// <summary>
        /// The timestamp is set first, so the one-second throttle counts from this call whatever
        /// the result.
        /// </summary>
        private void CheckLocationPermission()
        {
            lastPermissionCheck = Clock.Now;

            // When permission is granted, any warning still on screen is hidden and cleared. When
            // it is denied, a new warning is created only if none is showing.
            if (platformMethods.CheckLocationPermission())
            {
                if (permissionFlashMessage != null)
                {
                    permissionFlashMessage.Hide();
                    permissionFlashMessage = null;
                }
            }
            else if (permissionFlashMessage == null)
            {
                log.Warn($"User haven't granted permissions yet");

                // The OK button asks for permission again through the platform methods. The
                // message is shown at the bottom and styled as an error.
                permissionFlashMessage = FlashMessageFactory.CreateActionMessage(
                    I18n.General.Get("locationPermissionNotGrantedFlashMessageText"),
                    I18n.General.Get("okButton"),
                    platformMethods.AskLocationPermission,
                    FlashMessageLocation.Bottom,
                    0);

                permissionFlashMessage.Type = FlashMessageType.Error;
                permissionFlashMessage.Show();
            }
        }

        /// <summary>
        /// Does nothing while no races controller is attached; LastRefreshOnlineRacesAttempt is
        /// then left unchanged as well.
        /// </summary>
        private void RefreshOnlineRaces()
        {
            if (OnlineRacesDashboardViewController != null)
            {
                LastRefreshOnlineRacesAttempt = Clock.Now;
                OnlineRacesDashboardViewController.SynchronizeTimeOrLoad();
            }
        }

        /// <summary>
        /// Used as the cancel action of the progress indicator, and safe to call when no start is
        /// running. If the prepare step throws OperationCanceledException, the start methods log it
        /// and end without an error message.
        /// </summary>
        public void CancelStart()
        {
            startCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Called from the finally blocks of both start methods. Clearing the field reopens the
        /// gate for the next start, and the token is reset to CancellationToken.None.
        /// </summary>
        private void ReleaseStartCancellationTokenSource()
        {
            log.Info("Releasing token");
            startCancellationTokenSource?.Dispose();
            startCancellationTokenSource = null;
            startCancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// Pops the screen stack back to the first screen, then starts a fixed tutorial route. The
        /// Tutorial flag selects TutorialTrainingPrepareController and suppresses the
        /// limited-access dialog when a subscription error occurs.
        /// </summary>
        public async Task StartTrainingTutorial()
        {
            ScreensController.PopToFirst();

            var trainingPrepareSettings = new TrainingPrepareSettingsData
            {
                RouteId = 93394,
                Tutorial = true
            };

            await CheckAndShowTrainingScreen(trainingPrepareSettings);
        }

        /// <summary>
        /// Replays the dashboard tutorial on request. It creates and activates the tutorial at
        /// once, so both branches of InitTutorial find it present and active and do nothing more.
        /// </summary>
        public void StartDashboardTutorial()
        {
            tutorialFinished = false;
            View.InitTutorial();
            View.Tutorial.Active = true;
            View.Tutorial.Controller.NextStep();
        }

        /// <summary>
        /// WatchMode skips the device-readiness check, selects WatchRouteTrainingPrepareController
        /// and ends in the spectator screen. eventData may be null.
        /// </summary>
        public async Task StartWatching(EventData eventData = null)
        {
            var trainingPrepareSettings = new TrainingPrepareSettingsData
            {
                RouteId = routeId,
                EventData = eventData,
                Sport = SelectedSportProfile,
                WatchMode = true
            };

            await CheckAndShowTrainingScreen(trainingPrepareSettings);
        }

        /// <summary>
        /// Lets the user pick a ride mode for the route currently shown on the dashboard.
        /// </summary>
        public void StartTraining()
        {
            ShowRideModeSelectionScreen(routeId);
        }

        private void ShowRideModeSelectionScreen(int routeId)
        {
            var screen = UIScreen.CreateScreen<RideModeSelectionScreenBase, RideModeSelectionScreenDesktop,RideModeSelectionScreenMobile, RideModeSelectionScreenDesktop>();
            // The first callback starts a normal ride and the second starts race mode. Both
            // capture the parameter, not the field, so a later SetRoute does not change the route
            // they start.
            screen.Set(() => StartRoute(routeId, false), () => StartRoute(routeId, true), SelectedSportProfile, routeId);
            ScreensController.Push(screen);
        }

        /// <summary>
        /// Skips mode selection and starts the current route as a normal ride.
        /// </summary>
        public void StartJustRide()
        {
            StartRoute(routeId, false);
        }

        /// <summary>
        /// eventData must be non-null because its Type is read. RaceMode is true only for Race
        /// events. HasResistanceController is true only when the bike device set has a resistance
        /// controller.
        /// </summary>
        public async Task CheckAndShowTrainingScreen(EventData eventData)
        {
            var trainingPrepareSettings = new TrainingPrepareSettingsData
            {
                RouteId = routeId,
                EventData = eventData,
                Sport = SelectedSportProfile,
                RaceMode = eventData.Type == EventType.Race,
                HasResistanceController = deviceSetManager.BikeDeviceSet?.ResistanceController != null
            };
            
            await CheckAndShowTrainingScreen(trainingPrepareSettings);
        }
        
        /// <summary>
        /// Every path that does not push a screen ends the SignalR training-session state; the
        /// steps are device check, duplicate check, preparation, and then creating the screen.
        /// Watch mode ends in the spectator screen, and all other modes end in the training screen.
        /// </summary>
        public async Task CheckAndShowTrainingScreen(TrainingPrepareSettingsData trainingPrepareSettings)
        {
            bool tutorial = trainingPrepareSettings.Tutorial;

            // The session state is started before the checks, so each early return below has to
            // end it again.
            signalRAppStateProvider.StartTrainingSessionState(trainingPrepareSettings);

            // When the devices are not ready, a device screen opens and the same settings are
            // passed along, so a start from autoscan can continue into training.
            if (!trainingPrepareSettings.WatchMode && !deviceSetManager.DeviceSet.ReadyForTraining)
            {
                ShowDevicesScreen(true, trainingPrepareSettings);
                signalRAppStateProvider.EndTrainingSessionState();
                return;
            }

            // A second call while a start is still being prepared is rejected here, and only a
            // warning is logged.
            if (startCancellationTokenSource != null)
            {
                log.Warn("Tries to run training again");
                signalRAppStateProvider.EndTrainingSessionState();
                return;
            }
            
            startCancellationTokenSource = new CancellationTokenSource();
            startCancellationToken = startCancellationTokenSource.Token;

            // The progress indicator's cancel button calls CancelStart, which cancels the token
            // passed to the prepare controller.
            ShowProgress(CancelStart);
            SetProgressLabel(I18n.Dashboard.Get("loadingProgressLabel"), 0);

            TrainingScreenSettings trainingSettings = null;
            try
            {
                TrainingPrepareController controller;
                // Watch mode is checked first and wins over the tutorial flag. Anything that is
                // neither watch mode nor tutorial uses the route controller with the live segment
                // manager.
                if (trainingPrepareSettings.WatchMode)
                {
                    controller = new WatchRouteTrainingPrepareController(
                        BuildConfig, userManager, routeManager, arManager, eventManager);
                    
                    
                }
                else if (tutorial)
                {
                    controller = new TutorialTrainingPrepareController(BuildConfig, userManager, routeManager, arManager);
                }
                else
                {
                    controller = new RouteTrainingPrepareController(BuildConfig, userManager, routeManager, arManager, eventManager, liveSegmentManager);
                }
                    
                trainingSettings = await controller.CheckAndPrepareTrainingSettings(
                    trainingPrepareSettings, EnterTrainingProgressHandler,
                    startCancellationToken);

                // Storing the route here lets OnAppear restore it later. The map is set whichever
                // tab is selected.
                lastRouteDetail = trainingSettings.Route;
                Map.SetData(trainingSettings.Route);
            }
            catch (SubscriptionException e)
            {
                // A tutorial start ignores subscription errors without showing the limited-access
                // dialog.
                if (!tutorial)
                {
                    View.ShowLimitedAccessDialog(e.LimitedAccessType);
                }
            }
            catch (EnterTrainingOrWatchException exception)
            {
                FlashMessageFactory.CreateError(exception.LocalizedDescription).Show();
            }
            catch (OperationCanceledException)
            {
                log.Info(trainingPrepareSettings.WatchMode 
                    ? "Start spectator canceled" 
                    : "Start training canceled or time out");
            }
            catch (Exception e)
            {
                // Spectator failures are only logged. Training failures also show the user a
                // generic error message.
                if (trainingPrepareSettings.WatchMode)
                {
                    log.Error(e, "Start spectator failed");
                }
                else
                {
                    log.Error(e, "Training start failed");

                    FlashMessageFactory.CreateError(
                            I18n.Dashboard.Get("startTrainingFailedUnknownReasonErrorMessage"))
                        .Show();
                }
            }
            finally
            {
                // Runs before the screen is pushed, so the gate is reopened and the progress
                // indicator hidden even when preparation succeeds.
                ReleaseStartCancellationTokenSource();
                HideProgress();
            }

            // Null here means preparation threw one of the exceptions handled above, or returned
            // no settings.
            if (trainingSettings == null)
            {
                signalRAppStateProvider.EndTrainingSessionState();
                return;
            }

            try
            {
                // The spectator screen always uses its desktop type and returns early, leaving the
                // session state open for the pushed screen.
                if (trainingPrepareSettings.WatchMode)
                {
                    ScreensController.Push(CreateAndInitSpectatorScreen(trainingSettings));
                    return;
                }
                
                ScreensController.Push(CreateAndInitTrainingScreen(trainingSettings));
            }
            catch (Exception e)
            {
                // CreateAndInitTrainingScreen has already closed any half-built screen before
                // rethrowing. This handler logs the error, shows the message and ends the session
                // state.
                if (trainingPrepareSettings.WatchMode)
                {
                    log.Error(e, "Start spectator failed to create and init screen");
                }
                else
                {
                    log.Error(e, "Training start failed to create and init screen");

                    FlashMessageFactory.CreateError(
                            I18n.Dashboard.Get("startTrainingFailedUnknownReasonErrorMessage"))
                        .Show();
                }
                
                signalRAppStateProvider.EndTrainingSessionState();
            }
        }

        /// <summary>
        /// Restore, purchase and trial extension pass null because they cannot be cancelled.
        /// Navigation is refreshed so it reflects the indicator being shown.
        /// </summary>
        public void ShowProgress(UnityAction cancelAction)
        {
            View.ShowWaitingIndicator(cancelAction);
            View.UpdateNavigation();
        }

        public void HideProgress()
        {
            View.HideWaitingIndicator();
            View.UpdateNavigation();
        }

        /// <summary>
        /// value defaults to 0 and is passed straight to the view together with the label.
        /// </summary>
        public void SetProgressLabel(string label, float value = 0)
        {
            View.SetProgressLabel(label, value);
        }

        /// <summary>
        /// The profile screen uses its base type in the mobile slot.
        /// </summary>
        public void ShowUserSettings()
        {
            var screen = UIScreen.CreateScreen<ProfileScreenBase, ProfileScreenDesktop, ProfileScreenBase, ProfileScreenDesktop>();
            ScreensController.Push(screen);
        }

        /// <summary>
        /// The selected route and the close callback are passed to the virtual partners controller.
        /// OnVirtualPartnersScreenClose may still be null at this point.
        /// </summary>
        public void ShowVirtualPartners()
        {
            var screen = VirtualPartnersScreenBase.CreateScreen();
            screen.Controller.SelectedRouteId = routeId;
            screen.Controller.OnScreenClose = OnVirtualPartnersScreenClose;
            ScreensController.Push(screen);
        }

        public void ShowRunningKbPage()
        {
            UIUtils.NavigateUrlOrShowDialog("https://help.example/KB-running", View.GetComponentInChildren<DialogsView>());
        }
        
        /// <summary>
        /// In the Lorvavo build only a warning is shown. Without an IapSubscriptionManager from IoC
        /// the web checkout opens; otherwise the store dialog opens with the localized price.
        /// </summary>
        public void ShowSubscriptionByPlatform()
        {
            if (BuildConfig.IsLorvavoApp)
            {
                FlashMessageFactory.CreateWarning("Buy subscription unavailable at the moment").Show();
                return;
            }
            
            if (iapSubscriptionManager == null)
            {
                ShowSubscriptionWebPage();
            }
            else
            {
                ShowSubscriptionDialog();
            }
        }

        private void ShowSubscriptionDialog()
        {    
            View.ShowSubscriptionDialog(iapSubscriptionManager.LocalizedPriceString);
        }

        /// <summary>
        /// The button text is saved before it is replaced by the loading label, so it can be
        /// restored after the URL opens.
        /// </summary>
        private async void ShowSubscriptionWebPage()
        {
            string buttonText = View.SubscriptionButton.Text;

            View.SubscriptionButton.enabled = false;
            View.SubscriptionButton.Text = I18n.General.Get("loading");

            // Any failure while fetching the authenticated checkout URL falls through to the
            // public checkout URL in the catch below.
            try
            {
                UIUtils.OpenUrl(await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.SubscriptionCheckout));
            }
            catch
            {
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(SydenorComPublicUrl.SubscriptionCheckout));
            }

            // The button state is restored on both paths, because neither the URL fetch nor the
            // fallback can leave this method by an exception.
            View.SubscriptionButton.enabled = true;
            View.SubscriptionButton.Text = buttonText;
        }

        public RacePasswordDialog ShowEventPasswordDialog()
        {
            return View.ShowRacePasswordDialog();
        }

        /// <summary>
        /// Progress stays visible until the store calls back. A false result shows an error
        /// message. Exceptions thrown synchronously by Restore are logged, shown with their
        /// message, and also hide the progress indicator.
        /// </summary>
        public void RestoreSubscription()
        {
            try
            {
                ShowProgress(null);
                SetProgressLabel(I18n.Dashboard.Get("restorePurchaseLabel"));

                log.Info("Initiating product restore");
                iapSubscriptionManager.Restore(delegate(bool result)
                {
                    log.Info($"Restore completed: {result}");
                    
                    if (!result)
                    {
                        FlashMessageFactory.CreateError(I18n.Dashboard.Get("restorePurchaseFailedErrorMessage")).Show();
                    }
                    
                    HideProgress();
                });
            }
            catch (Exception e)
            {
                log.Error(e, $"Restoring subscription failed: {e.Message}");
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("restorePurchaseFailedDetailErrorMessage", e.Message)).Show();
                HideProgress();
            }
        }

        /// <summary>
        /// Progress is hidden and analytics are sent in every callback path. If Purchase throws
        /// synchronously, only an error message is shown and the progress indicator hidden, and no
        /// analytics are sent.
        /// </summary>
        public void PurchaseSubscription()
        {
            try
            {
                ShowProgress(null);
                SetProgressLabel(I18n.Dashboard.Get("subscriptionPurchaseProgressLabel"));

                iapSubscriptionManager.Purchase(delegate(IapSubscriptionResult result)
                {
                    if (result.Success)
                    {
                        // A successful purchase whose subscribed user id differs from the
                        // logged-in user shows a bottom warning for 10 s, but it is still recorded
                        // as purchased.
                        if (result.SubscribedUserId != userManager.GetUser().Id)
                        {
                            FlashMessageFactory.CreateWarning(I18n.Dashboard.Get("storeSubscriptionBoundToOtherUserWarningMessage"), FlashMessageLocation.Bottom, 10).Show();
                        }

                        inAppSubscriptionPurchaseAnalytics?.WithSubscriptionPurchased(true);
                    }
                    else
                    {
                        inAppSubscriptionPurchaseAnalytics?.WithSubscriptionPurchased(false);
                        
                        // A deferred purchase gets an info message and its own analytics flag. A
                        // cancelled purchase that was not deferred gets no message at all.
                        if (result.PurchaseDeferred)
                        {
                            FlashMessageFactory.Create(I18n.Dashboard.Get("subscriptionDeferredPurchaseMessage"), FlashMessageType.Info).Show();
                            inAppSubscriptionPurchaseAnalytics?.WithPurchaseDeferred(true);
                        }
                        else if (!result.Cancelled)
                        {
                            string errorMessage = IapSubscriptionManager.GetErrorMessage(result);
                            FlashMessageFactory.CreateError(I18n.Dashboard.Get("subscriptionPurchaseFailedErrorMessage", errorMessage)).Show();
                            
                            // When both failure reasons are present, only the purchase failure
                            // reason is recorded.
                            if (result.PurchaseFailureReason.HasValue)
                            {
                                inAppSubscriptionPurchaseAnalytics?.WithPurchaseFailureReason(result.PurchaseFailureReason);
                            }
                            else if (result.BindingFailureReason.HasValue)
                            {
                                inAppSubscriptionPurchaseAnalytics?.WithBindingFailureReason(result.BindingFailureReason);
                            }
                        }
                    }

                    inAppSubscriptionPurchaseAnalytics?.SendAsync();
                    HideProgress();
                });
            }
            catch (Exception e)
            {
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("subscriptionPurchaseFailedErrorMessage", e.Message)).Show();
                HideProgress();
            }
        }

        /// <summary>
        /// Records the route in crash metadata and in the routeId field. The detail may be null
        /// because it is not available yet; later the RouteDetailRefreshedMessage handler supplies
        /// it for this same id.
        /// </summary>
        public void SetRoute(RouteInfoData routeInfo)
        {
            loggingManager.SetUserMetadata("routeId", routeInfo.Id.ToString());
            routeId = routeInfo.Id;

            RouteDetailData routeDetail = routeManager.GetRouteDetail(routeId);

            // Inconsistent cached data shows an error and is treated like missing data, so the map
            // is cleared instead of drawing a broken route.
            if (routeDetail != null && !routeDetail.CheckRouteConsistency())
            {
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("routeWrongDataError")).Show();
                routeDetail = null;
            }

            SetRouteDetail(routeDetail);
        }

        /// <summary>
        /// Does nothing unless both the event id and the event type have values.
        /// </summary>
        public void ShowStartList(int? eventId, EventType? eventType)
        {
            if (!eventId.HasValue || !eventType.HasValue)
            {
                return;
            }

            var screen = UIScreen.CreateScreen<StartListScreenBase, StartListScreenDesktop, StartListScreenMobile, StartListScreenDesktop>();
            screen.Controller.Id = eventId.Value;
            screen.Controller.EventType = eventType.Value;
            ScreensController.Push(screen);
        }

        #region CALIBURN HANDLERS
        void IHandle<CareerLevelsRefreshedMessage>.Handle(CareerLevelsRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            // GetCareerLevel adds one to the reported level and keeps -1 as it is.
            View.SetCareerData(careerManager.GetCurrentMainLevel(), GetCareerLevel());
        }

        void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            // Uses the user carried in the message, not a new read from the user manager.
            View.SetUserData(message.User);
            View.SetSubscription(message.User.Subscription, TgManager.TgSubscriptionStatus);
        }

        /// <summary>
        /// Ignores refreshes for other routes. Example: with routeId 12, a null detail is ignored
        /// silently if lastRouteDetail has id 12, but it shows a download error if lastRouteDetail
        /// is for route 7, and the map is left unchanged in both cases.
        /// </summary>
        void IHandle<RouteDetailRefreshedMessage>.Handle(RouteDetailRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            if (message.RouteId != routeId)
            {
                return;
            }
            
            if (message.RouteDetail == null)
            {
                if (lastRouteDetail != null && routeId== lastRouteDetail.Id)
                {
                    return;
                }
                
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("routeDownloadFailedError")).Show();
            }
            else if (message.RouteDetail.CheckRouteConsistency())
            {
                // A consistent detail goes through SetRouteDetail, which stores it, draws it on
                // the training tab and requests its AR file.
                SetRouteDetail(message.RouteDetail);
            }
            else
            {
                // An inconsistent detail shows an error and clears both the stored detail and, on
                // the training tab, the map.
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("routeWrongDataError")).Show();
                SetRouteDetail(null);
            }
        }

        void IHandle<MonitoringSelectOnlineRaceMessage>.Handle(MonitoringSelectOnlineRaceMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            // Switches to the races tab (index 1) before passing the selected race to the races
            // controller.
            if (View.TrainingTypeToggleBar.SelectedIndex != 1)
            {
                View.TrainingTypeToggleBar.SelectedIndex = 1;
            }

            OnlineRacesDashboardViewController.SelectedEventChanged(message.onlinerace);
        }

        void IHandle<BrazeInAppMessageReceivedMessage>.Handle(BrazeInAppMessageReceivedMessage message)
        {
            // If the gate in CanDisplayProductNews is closed, the message waits for a later check
            // from Start, OnAppear or TutorialCompleted.
            CheckNewInAppMessage();
        }
        
        void IHandle<CompAppActionMessage<CompAppStartTrainingSessionAction>>.Handle(CompAppActionMessage<CompAppStartTrainingSessionAction> message)
        {
            // A null message or null payload is ignored. ItemId is used as the route id.
            if (message?.Data == null)
            {
                return;
            }

            // Route starts read SelectedSportProfile, so the toggle is moved to cycling before the
            // start is built.
            EnsureCyclingDashboard();
            
            // StartTraining starts a normal ride and StartTimeTrial starts race mode. Any other
            // action does nothing.
            switch (message.Action)
            {
                case CompAppIncomingActionType.StartTraining:
                    StartRoute(message.Data.ItemId, false);
                    break;
                case CompAppIncomingActionType.StartTimeTrial:
                    StartRoute(message.Data.ItemId, true);
                    break;
            }
        }

        void IHandle<CompAppActionMessage<CompAppStartWorkoutAction>>.Handle(CompAppActionMessage<CompAppStartWorkoutAction> message)
        {
            if (message?.Data == null)
            {
                return;
            }
            
            EnsureCyclingDashboard();
            
            // Only the StartWorkout action is acted on. ItemId is the workout id, and RouteId
            // chooses the route the workout runs on.
            if (message.Action == CompAppIncomingActionType.StartWorkout) 
            {
                StartWorkout(message.Data.ItemId, message.Data.RouteId);
            }
        }

        void IHandle<CompAppConnectionMessage>.Handle(CompAppConnectionMessage message)
        {
            View.SetCompanionAppConnectionStatus(message.Action);
        }
        
        /// <summary>
        /// Dispatches by the runtime type of the deep-link message, and message types not listed
        /// here are ignored. Route deep links follow the same mode mapping as companion-app starts,
        /// and a mode that is neither TimeTrial nor JustRide opens the selection screen.
        /// </summary>
        void IHandle<BaseSydenorDeepLinkMessage>.Handle(BaseSydenorDeepLinkMessage message)
        {
            switch (message)
            {
                case BuySubscriptionDeepLinkMessage _:
                    ShowSubscriptionByPlatform();
                    break;
                
                case StartRouteDeepLinkMessage startRouteDeepLink:
                    EnsureCyclingDashboard();
                    switch (startRouteDeepLink.Mode)
                    {
                        case RideMode.TimeTrial:
                            StartRoute(startRouteDeepLink.RouteId, true);
                            break;
                        
                        case RideMode.JustRide:
                            StartRoute(startRouteDeepLink.RouteId, false);
                            break;
                        
                        default:
                            ShowRideModeSelectionScreen(startRouteDeepLink.RouteId);
                            break;
                    }
                    break;
                
                case StartWorkoutDeepLinkMessage startWorkoutDeepLink:
                    StartWorkout(startWorkoutDeepLink.WorkoutId, startWorkoutDeepLink.RouteId);
                    break;
                
                // The category is saved before the change-route screen is created.
                case SetRouteCategoryDeepLinkMessage setRouteCategoryDeepLink:
                    routeManager.SaveLastSelectedCategoryId(setRouteCategoryDeepLink.CategoryId);
                    ShowChangeRoute();
                    break;
                
                // Selects the races tab, then passes the event id to the races view's
                // SelectRegisterLaunch.
                case SetEventDeepLinkMessage setEventDeepLink:
                    View.TrainingTypeToggleBar.SelectedIndex = 1;
                    View.GetOnlineRacesDashboardView().Controller.SelectRegisterLaunch(setEventDeepLink.EventId);
                    break;
                
                case ExtendTrialDeepLinkMessage extendTrialDeepLink:
                    ExtendTrial(extendTrialDeepLink.CampaignId);
                    break;
            }
        }
        
        /// <summary>
        /// Changes the toggle only when the profile is not already cycling. Index 0 is cycling, as
        /// set up in Start.
        /// </summary>
        private void EnsureCyclingDashboard()
        {
            if (SelectedSportProfile != SportProfile.Cycling)
            {
                View.SportProfileToggleBar.SelectedIndex = 0;
            }
        }
        #endregion 
        
        /// <summary>
        /// Always stores the detail, but draws it on the map only on the training tab. A null
        /// detail clears the map on that tab.
        /// </summary>
        private void SetRouteDetail(RouteDetailData routeDetail)
        {
            lastRouteDetail = routeDetail;

            if (View.TrainingTypeToggleBar.SelectedIndex == 0) // training screen, not race screen
            {
                Map.SetData(routeDetail);
            }

            if (routeDetail != null)
            {
                // The AR file request gets CancellationToken.None, and its task is not awaited, so
                // this method returns before the request finishes.
                arManager.GetARFileAsync(routeDetail.RouteInfo, CancellationToken.None);
            }
        }

        /// <summary>
        /// -1 is passed through unchanged; any other reported level is returned plus one, so 0
        /// becomes 1 and 4 becomes 5.
        /// </summary>
        private int GetCareerLevel()
        {
            careerManager.GetCurrentLevel(out int level);
            return level == -1 ? -1 : ++level;
        }

        private void EnterTrainingProgressHandler(TrainingPrepareProgressState state, float value)
        {   
            string message = TrainingPrepareController.TrainingPrepareProgressToLocalizedString(state, value);
            // A progress state without a localized text leaves the current label and value as they
            // are.
            if (message == null)
            {
                return;
            }

            SetProgressLabel(message, value);
        }
        
        /// <summary>
        /// The spectator screen is always the desktop type, whatever the platform.
        /// </summary>
        private static SpectatorScreenDesktop CreateAndInitSpectatorScreen(TrainingScreenSettings settings)
        {
            SpectatorScreenDesktop screen = UIRect.Create<SpectatorScreenDesktop>();
            screen.Controller.Initialize(settings);

            return screen;
        }

        /// <summary>
        /// If initialization throws, the half-built screen is closed through its controller, or
        /// directly if that also throws, and the original exception is rethrown for the caller. If
        /// CreateScreen itself throws, screen is still null and nothing is closed.
        /// </summary>
        private static TrainingScreenBase CreateAndInitTrainingScreen(TrainingScreenSettings settings)
        {
            TrainingScreenBase screen = null;
            
            try
            {
                screen = UIScreen
                    .CreateScreen<TrainingScreenBase, TrainingScreenDesktop, TrainingScreenMobile, TrainingScreenAppleTv>();
                screen.Controller.Initialize(settings);
                return screen;
            }
            catch (Exception)
            {
                try
                {
                    if (screen != null)
                    {
                        screen.Controller.Close();
                    }
                }
                catch
                {
                    if (screen != null)
                    {
                        screen.Close();
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Forces cycling and builds settings from the task. The trial-challenge manager is told
        /// about the task together with the session id before the start begins. DoWorkout tasks pop
        /// to the first screen and use the workout path; every other task type uses the route path.
        /// </summary>
        public void StartTrialChallenge(TrialChallengeTaskData task)
        {
            log.Info("Trying to start trial challenge: " + task.Id);

            EnsureCyclingDashboard();

            TrainingPrepareSettingsData data = TrainingPrepareSettingsData.CreateTrialChallengeTask(task);
            
            trialChallengeManager.StartTrialChallengeTask(task, data.SessionId);
            
            if (task.TaskType == TrialChallengeTaskType.DoWorkout)
            {
                ScreensController.PopToFirst();
                CheckAndShowWorkoutTrainingScreen(data);
            }
            else
            {
                CheckAndShowTrainingScreen(data);
            }
        }

        /// <summary>
        /// Uses the given route id rather than the routeId field, together with the current sport
        /// profile and whether the bike device set has a resistance controller.
        /// </summary>
        private void StartRoute(int routeId, bool isRaceMode)
        {
            var trainingPrepareSettings = new TrainingPrepareSettingsData
            {
                RouteId = routeId,
                Sport = SelectedSportProfile,
                RaceMode = isRaceMode,
                HasResistanceController = deviceSetManager.BikeDeviceSet?.ResistanceController != null
            };
            
            CheckAndShowTrainingScreen(trainingPrepareSettings);
        }
        
        /// <summary>
        /// Pops the stack back to the first screen first. The settings carry no sport profile, only
        /// the workout and route ids.
        /// </summary>
        private void StartWorkout(int workoutId, int routeId)
        {
            ScreensController.PopToFirst();

            var trainingPrepareSettings = new TrainingPrepareSettingsData
            {
                WorkoutId = workoutId,
                RouteId = routeId
            };
            
            CheckAndShowWorkoutTrainingScreen(trainingPrepareSettings);
        }

        /// <summary>
        /// Follows the same steps as CheckAndShowTrainingScreen: session state, device check,
        /// duplicate gate, preparation, then screen creation. It has no watch or tutorial mode, and
        /// it leaves the map and lastRouteDetail unchanged.
        /// </summary>
        private async Task CheckAndShowWorkoutTrainingScreen(TrainingPrepareSettingsData trainingPrepareSettings)
        {
            signalRAppStateProvider.StartTrainingSessionState(trainingPrepareSettings);

            // Unready devices open the device screens without continuing the start, so the workout
            // is not resumed after pairing.
            if (!deviceSetManager.DeviceSet.ReadyForTraining)
            {
                ShowDevicesScreen(false, null);
                signalRAppStateProvider.EndTrainingSessionState();
                return;
            }
            
            if (startCancellationTokenSource != null)
            {
                log.Warn("Tries to run workout training again");
                signalRAppStateProvider.EndTrainingSessionState();
                return;
            }
            
            startCancellationTokenSource = new CancellationTokenSource();
            startCancellationToken = startCancellationTokenSource.Token;

            ShowProgress(CancelStart);
            SetProgressLabel(I18n.Dashboard.Get("loadingProgressLabel"), 0);

            TrainingScreenSettings trainingSettings = null;
            
            try
            {
                var controller = new WorkoutTrainingPrepareController(
                    BuildConfig, userManager, routeManager, arManager, workoutManager);
                
                trainingSettings = await controller.CheckAndPrepareTrainingSettings(
                    trainingPrepareSettings, EnterTrainingProgressHandler,
                    startCancellationToken);
            }
            catch (SubscriptionException e)
            {   
                // Unlike the route path, the limited-access dialog is shown here without a
                // tutorial exception.
                View.ShowLimitedAccessDialog(e.LimitedAccessType);
            }
            catch (EnterTrainingOrWatchException exception)
            {
                FlashMessageFactory.CreateError(exception.LocalizedDescription).Show();
            }
            catch (OperationCanceledException)
            {
                log.Info("Start training canceled or timed out");
            }
            catch (Exception e)
            {
                log.Error(e, "Training start failed");
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("startTrainingFailedUnknownReasonErrorMessage"))
                    .Show();
            }
            finally
            {
                ReleaseStartCancellationTokenSource();
                HideProgress();
            }

            if (trainingSettings == null)
            {
                signalRAppStateProvider.EndTrainingSessionState();
                return;
            }

            try
            {
                WorkoutTrainingScreenBase screen = UIScreen.CreateScreen<
                    WorkoutTrainingScreenBase, WorkoutTrainingScreenDesktop, WorkoutTrainingScreenBase,
                    WorkoutTrainingScreenDesktop>();
                screen.Controller.Initialize(trainingSettings);
                ScreensController.Push(screen);
            }
            catch (Exception e)
            {
                // On failure the session state is ended before the error message is shown; a
                // successful push leaves it open for the workout screen.
                log.Error(e, "Training start failed to create and init screen");
                signalRAppStateProvider.EndTrainingSessionState();
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("startTrainingFailedUnknownReasonErrorMessage"))
                    .Show();
            }
        }

        /// <summary>
        /// Shared by Start, OnAppear, TutorialCompleted and the Braze message handler. Nothing is
        /// shown while CanDisplayProductNews is false.
        /// </summary>
        private void CheckNewInAppMessage()
        {
            if (CanDisplayProductNews)
            {
                ShowInAppMessageDialog(BrazeController.GetMessage());
            }
        }

        private async void ExtendTrial(string campaignId)
        {
            ShowProgress(null);
            SetProgressLabel(I18n.Dashboard.Get("loadingProgressLabel"));
            
            // The trial extension result is awaited while an uncancellable progress indicator is
            // showing.
            var result = await userManager.ExtendTrial(campaignId);

            // Only a successful extension refreshes the user and then the subscription view. The
            // result dialog is shown in both cases, after the progress indicator is hidden.
            if (result.Success)
            {
                await userManager.RefreshUser();
                View.SetSubscription(userManager.GetUser().Subscription, TgManager.TgSubscriptionStatus);
            }
            
            HideProgress();
            View.ShowExtendedTrialDialog(result);
        }
    }
}
