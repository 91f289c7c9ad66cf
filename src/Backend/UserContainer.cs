/*
 * Holds one user's service instances in a locked dictionary keyed by service type and exposes them
 * to a Caliburn.Micro SimpleContainer. The handlers that AddHandlers registers look entries up
 * only when a service is requested, so a lookup returns null until Configure has stored that
 * entry. Configure builds every service for the given user, records each IUserMandatoryDataLoader
 * as it is stored, and finally collects every IRefreshable entry into a Refreshables set. Init
 * then runs the pre-init checks, connects the hub and starts mandatory data loading, which awaits
 * all loaders and publishes a UserMandatoryDataLoadedMessage. LogoutAll clears user ids and stops
 * refreshing, while RemoveAll disposes the entries and empties the container.
 */
#define NLOG_ALL

using AiUnity.NLog.Core;
using BestHTTP.SignalRCore;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Career;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.LorvaVo;
using Sydenor.Backend.Device.LorvaVo.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Login;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.Recombee;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Analytics;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Training;
using Sydenor.Backend.TrainingPeaks;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.Backend.Workout;
using Sydenor.UI.Video;
using Sydenor.Utils.Threading;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend
{
    public class UserContainer : IRefreshable, IUserMandatoryDataLoader
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly IEventAggregator messenger;
        /// <summary>
        /// One instance per service type; a later Set for the same type replaces the earlier value.
        /// Every read and write locks on this dictionary itself.
        /// </summary>
        private readonly Dictionary<Type, object> entries;
        /// <summary>
        /// Built by RegisterRefreshables at the end of Configure and set to null by RemoveAll;
        /// while null, RefreshAsync awaits an already completed task.
        /// </summary>
        private Refreshables refreshables;
        /// <summary>
        /// Wraps ExecuteMandatoryDataInit; MandatoryDataInit goes through this wrapper instead of
        /// calling that method directly.
        /// </summary>
        private readonly OnlyOneTask<bool> mandatoryInitTask;
        /// <summary>
        /// Appended to by Set whenever the stored instance implements IUserMandatoryDataLoader,
        /// once per Set call, and cleared by RemoveAll.
        /// </summary>
        private readonly List<IUserMandatoryDataLoader> onInitLoader;
        private readonly IBuildConfig buildConfig;
        private IUserManager userManager;
        /// <summary>
        /// True only from the end of a completed Configure until the next LogoutAll or RemoveAll;
        /// it gates RefreshAsync.
        /// </summary>
        private bool configured;

        public UserContainer(IEventAggregator messenger, IBuildConfig buildConfig)
        {
            this.messenger = messenger;
            // A null buildConfig falls back to the one registered in IoC.
            this.buildConfig = buildConfig ?? IoC.Get<IBuildConfig>();
            entries = new Dictionary<Type, object>();
            onInitLoader = new List<IUserMandatoryDataLoader>();
            mandatoryInitTask = new OnlyOneTask<bool>(ExecuteMandatoryDataInit);
        }

        async Task IRefreshable.RefreshAsync()
        {
            // Refresh requests that arrive before Configure finishes, or after logout, are
            // dropped.
            if (!configured)
                return;

            await (refreshables?.Run() ?? Task.CompletedTask);
        }

        public Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            return mandatoryInitTask.GetOrInvokeAsync(ct);
        }

        /// <summary>
        /// All() on an empty list is true, so with no loaders registered (before Configure or after
        /// RemoveAll) this reports ready.
        /// </summary>
        public bool MandatoryDataReady => onInitLoader.All(l => l.MandatoryDataReady);

        /// <summary>
        /// Each handler calls Get when the container is asked for the type. Types that Configure
        /// skipped resolve to null: IapSubscriptionManager on unsupported platforms, and whichever
        /// of IActivityManager or ActivityManagerNew was not chosen.
        /// </summary>
        public void AddHandlers(SimpleContainer container)
        {
            AddHandler<IUserManager>(container);
            AddHandler<CareerManager>(container);
            AddHandler<RouteManager>(container);
            AddHandler<WorkoutManager>(container);
            AddHandler<IChallengeManager>(container);
            AddHandler<EventManager>(container);
            AddHandler<Utils.DateTimeHelper.IServerDateTimeProvider>(container);
            AddHandler<TrainingManager>(container);
            AddHandler<IapSubscriptionManager>(container);
            AddHandler<DeviceSetManager>(container);
            AddHandler<UserDeviceSetsDao>(container);
            AddHandler<TrainingPeaksManager>(container);
            AddHandler<IOnboardingManger>(container);
            AddHandler<ILiveSegmentManager>(container);
            AddHandler<ITrialChallengeManager>(container);
            AddHandler<IActivityManager>(container);
            AddHandler<ActivityManagerNew>(container);
            AddHandler<ISignalRAppStateProvider>(container);
            AddHandler<CompAppHub>(container);
            AddHandler<IVideoPlayerFactory>(container);
            AddHandler<ICategoryRouteSelectionAnalytics>(container);
            AddHandler<IRecombeeManager>(container);
        }

        public void Configure(UserData user, bool isUserFresh, FeatureManager featureManager = null)
        {
            log.Info("UserContainer.Configure started.");

            if (user == null)
            {
                log.Fatal("user null, should not happen.");
                throw new ArgumentNullException(nameof(user));
            }

            // The user id reaches FeatureManager and LogOnceManager before any service below is
            // created.
            SetUserId(user.Id);

            userManager = new UserManager(user, isUserFresh);
            // The selected sport profile is read once here and passed to the RouteManager further
            // down.
            SportProfile sportProfile = userManager.GetSettings().SelectedSportProfile;
            Set<IUserManager>(userManager);

            var appStateProvider = new SignalRAppStateProvider(IoC.Get<Utils.DateTimeHelper.ICurrentDateTimeProvider>());
            // The hub client is only built here, with CompAppRetryPolicy for reconnects; the
            // connection is started later, in Init.
            var signalR = new Network.SignalR.SignalRProvider.SignalRBestHttp(AppConfig.AppControlCompAppHubUrl, IoC.Get<IAuthenticationProvider>())
            {
                ReconnectPolicy = new CompAppRetryPolicy()
            };
            Set<ISignalRAppStateProvider>(appStateProvider);
            Set(new CompAppHub(signalR, appStateProvider, IoC.Get<EventAggregator>(), buildConfig, AppConfig.Version));

            Set(new CareerManager(user.Id, null, IoC.Get<IOAuthTokenProvider>()));

            var requestManager = IoC.Get<HttpRequestManager>();
            var analyticEventManager = IoC.Get<IAnalyticEventManager>();

            Set<ILiveSegmentManager>(new LiveSegmentManager(requestManager));
            Set<ITrialChallengeManager>(new TrialChallengeManager(user.Id, requestManager, analyticEventManager, IoC.Get<AppSettingsManager>(), null));
            Set(new RouteManager(user.Id, sportProfile));
            Set(new WorkoutManager(user.Id));
            Set<IChallengeManager>(new ChallengeManager(user.Id));
            Set<ICategoryRouteSelectionAnalytics>(new CategoryRouteSelectionAnalytics(analyticEventManager));
            Set<IRecombeeManager>(new RecombeeManager(IoC.Get<IOAuthTokenProvider>()));

            // When featureManager is null or lacks the flag, the older ActivityManager is used.
            // Only one of the two keys is filled, and ActivityManagerNew is stored under its
            // concrete type, so Init's Get<IActivityManager>() finds nothing on that path.
            if (featureManager?.Contains(FeatureFlag.NewActivityUploadV2) == true)
            {
                Set(new ActivityManagerNew(new ActivityDaoNew(user.Id), requestManager));
                log.Info("App configured to use ActivityManagerNew.");
            }
            else
            {
                Set<IActivityManager>(new ActivityManager(user.Id, null));
                log.Info("App configured to use ActivityManager.");
            }

            var eventManager = new EventManager(user.Id, requestManager);
            Set(eventManager);
            // The same EventManager object is stored under two keys, so both types resolve to one
            // instance.
            Set<Utils.DateTimeHelper.IServerDateTimeProvider>(eventManager);

            if (IapSubscriptionManager.IsCurrentPlatformSupported)
            {
                Set(new IapSubscriptionManager(userManager, buildConfig));
            }

            Set(new TrainingPeaksManager(user.Id));
            Set<IOnboardingManger>(new OnboardingManger(userManager, requestManager));
            Set<IVideoPlayerFactory>(new VideoPlayerFactory(buildConfig, IoC.Get<FeatureManager>()));

            var userDeviceSetsDao = new UserDeviceSetsDao(user.Id, null);
            Set(userDeviceSetsDao);

            IDeviceSetsDao deviceSetsDao;
            // UseGlobalBike picks the device-set store: the shared one from IoC, or the per-user
            // dao created above. The per-user dao is registered in either case.
            if (IoC.Get<AppSettingsManager>().Load().UseGlobalBike)
            {
                deviceSetsDao = IoC.Get<GlobalDeviceSetsDao>();
                SydenorLogger.GetLogger().Info("Using GlobalDeviceSetsDao");
            }
            else
            {
                deviceSetsDao = userDeviceSetsDao;
                SydenorLogger.GetLogger().Info("Using UserDeviceSetsDao");
            }

            var mainDeviceAdapter = IoC.Get<MainDeviceAdapter>();
            // The user settings are adjusted for the main device before the DeviceSetManager below
            // receives the same userManager.
            userManager.UpdateUserSettingByDeviceType(mainDeviceAdapter, buildConfig);

            var deviceSetManager = new DeviceSetManager(
                deviceSetsDao,
                DeviceEnvironment.GetInstance(),
                mainDeviceAdapter,
                userManager,
                AppConfig.SetSourcesTogether,
                buildConfig.IsLorvavoApp ? BaseLorvaVoDeviceAdapter.DefaultDeviceSetData : DeviceSetData.DefaultDeviceSetsData);

            // The flag is written only when it is true; otherwise DeviceSetManager keeps its own
            // UseSimulators value.
            if (AppConfig.ForceSimulatorEnabledOnStartUp)
            {
                deviceSetManager.UseSimulators = AppConfig.ForceSimulatorEnabledOnStartUp;
            }

            Set(deviceSetManager);
            // TrainingManager takes the DeviceSetManager set above.
            Set(new TrainingManager());

            // Runs after every Set call, so it sees all entries; anything stored after this point
            // would not be refreshed.
            RegisterRefreshables();

            IoC.Get<IAnalyticEventsContainerFactory>().RegisterUser(user);

            // Set last, so an exception earlier in Configure leaves it false while keeping
            // whatever entries were already stored.
            configured = true;
            log.Info("UserContainer.Configure done.");
        }

        /// <summary>
        /// Expects Configure to have run first: otherwise Get&lt;CompAppHub&gt;() returns null, and
        /// the ConnectAsync call throws when the network is connected.
        /// </summary>
        public void Init(LoggedUserInfo userInfo)
        {
            // Failures here are logged inside the method and do not stop the steps below.
            TryCheckPreInitChanges(userInfo);

            Get<IActivityManager>()?.Init();

            if (IoC.Get<INetworkCheckingManager>().CurrentStatus.Status == NetworkCheckingStatusType.Connected)
            {
                // Connects only when the network is reported as connected; the returned task is
                // not awaited.
                Get<CompAppHub>().ConnectAsync();
            }

            // Resolved through IoC rather than read directly from entries.
            IoC.Get<ITrialChallengeManager>()?.Init();

            // The task is not awaited, so Init returns before loading ends; the outcome is
            // announced by the message that ExecuteMandatoryDataInit publishes.
            MandatoryDataInit(CancellationToken.None);
        }

        public void LogoutAll()
        {
            // Both managers get -1 as the user id.
            IoC.Get<FeatureManager>().SetUserId(-1);
            IoC.Get<LogOnceManager>().SetUserId(-1);
            IoC.Get<IAnalyticEventsContainerFactory>().UnregisterUser();
            IoC.Get<CompAppHub>()?.DisconnectAsync();
            // Entries are kept; only refreshing stops until RemoveAll disposes them.
            configured = false;
        }

        public void RemoveAll()
        {
            // DeviceSetManager is disposed first, ahead of the other entries, before the loader
            // list is cleared.
            Get<DeviceSetManager>()?.Dispose();
            onInitLoader.Clear();

            lock (entries)
            {
                // Every stored entry that implements IDisposable is disposed while the lock is
                // held.
                foreach (var disposable in entries.Values.OfType<IDisposable>())
                {
                    disposable.Dispose();
                }

                entries.Clear();
                refreshables = null;
            }

            configured = false;
        }

        private void SetUserId(int userId)
        {
            IoC.Get<FeatureManager>().SetUserId(userId);
            IoC.Get<LogOnceManager>().SetUserId(userId);
        }

        private void AddHandler<TService>(SimpleContainer container)
        {
            // The lambda captures this container, so each resolution reads whatever entry is
            // current at that moment.
            container.Handler<TService>(c => Get<TService>());
        }

        private T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        private object Get(Type type)
        {
            lock (entries)
            {
                // Missing types give null, which Get<T> casts to T.
                return DictionaryExtensions.GetValueOrDefault(entries, type, null);
            }
        }

        private void Set<TService>(TService impl)
        {
            lock (entries)
            {
                entries[typeof(TService)] = impl;
            }

            // onInitLoader is updated outside the lock.
            if (impl is IUserMandatoryDataLoader loader)
            {
                onInitLoader.Add(loader);
            }
        }

        private void RegisterRefreshables()
        {
            lock (entries)
            {
                // A new set replaces any earlier one instead of adding to it.
                refreshables = new Refreshables(null);

                // An instance stored under two keys appears twice in entries.Values.
                foreach (var entry in entries.Values)
                {
                    if (entry is IRefreshable refreshable)
                    {
                        refreshables.Register(refreshable);
                    }
                }
            }
        }

        private void TryCheckPreInitChanges(LoggedUserInfo userInfo)
        {
            // Errors from either step, including a null userManager or a failed cast in
            // DecideRiderLabelsVisibility, are logged and swallowed.
            try
            {
                UpdateHelper.CheckAppVersionChangedForUser();
                DecideRiderLabelsVisibility(userInfo);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error updating version for user: " + ex.Message);
            }
        }

        private void DecideRiderLabelsVisibility(LoggedUserInfo userInfo)
        {
            if (userInfo?.Settings == null)
                return;

            // Only an Unset value receives a default; an explicit Show or Hide is never
            // overwritten.
            if (userInfo.Settings.RiderLabelsVisibility != RiderLabelsVisibility.Unset)
                return;

            // Example: a user who finished onboarding gets Show, any other user gets Hide.
            var newVisibility = userInfo.OnBoardingDone ? RiderLabelsVisibility.Show : RiderLabelsVisibility.Hide;

            // The save below casts userManager to IDataEditable<UserSettingsData> and writes the
            // value through a callback on the settings.
            log.Info("User " + userInfo.Data.Username + " does not have set the rider labels visibility. "
                + string.Format("New default value set: [{0}] - based on onboarding status.", newVisibility));

            ((IDataEditable<UserSettingsData>)userManager).Save(sett =>
            {
                sett.RiderLabelsVisibility = newVisibility;
            });
        }

        private async Task<bool> ExecuteMandatoryDataInit(CancellationToken ct)
        {
            // Returns early without starting any loader or publishing a message.
            if (MandatoryDataReady)
                return true;

            // All loaders start before any is awaited, so they run at the same time with the same
            // token.
            Task<bool>[] tasks = onInitLoader.Select(i => i.MandatoryDataInit(ct)).ToArray();

            try
            {
                // Example: results true, false, true give allSuccess false. If any task faults or
                // is cancelled, WhenAll throws and the catch below returns false.
                bool allSuccess = (await Task.WhenAll(tasks)).All(t => t);
                log.Info("User mandatory data loaded (all success: {0})", allSuccess);

                // When cancelled, no message is sent, but the computed result is still returned.
                if (!ct.IsCancellationRequested)
                {
                    messenger.PublishOnCurrentThread(new UserMandatoryDataLoadedMessage(allSuccess));
                }

                return allSuccess;
            }
            catch (Exception e)
            {
                log.Warn(e, "Error during init of mandatory tasks");
                // No UserMandatoryDataLoadedMessage is published on this path.
                return false;
            }
        }
    }
}
