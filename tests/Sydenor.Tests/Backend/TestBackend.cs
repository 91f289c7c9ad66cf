using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Configurations;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Api;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Career;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.LorvaVo;
using Sydenor.Backend.Device.LorvaVo.Extensions;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.DeepLink.Receiver;
using Sydenor.Backend.Http.DeepLink.Resolver;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Login;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Services;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Recombee;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.TrainingPeaks;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Workout;
using Sydenor.Tests.Backend.Http.DeepLink;

namespace Sydenor.Tests.Backend
{
    /// <summary>
    /// The backend services as AppBootstrapper and ContainerConfigurer register them (those that
    /// compile now), in a fresh container that IoC points at: each call is a new start of the app.
    /// </summary>
    internal static class TestBackend
    {
        public static SimpleContainer Start()
        {
            var container = new SimpleContainer();
            IoC.GetInstance = container.GetInstance;

            container.Singleton<IEventAggregator, EventAggregator>();

            IBuildConfig buildConfig = BuildConfig.GetInstance();
            container.Instance(buildConfig);
            container.Singleton<PlatformMethods, WindowsPlatformMethods>();
            var version = container.GetInstance<PlatformMethods>().GetApplicationVersionWithBuild();
            container.Handler<UserDao>(x => new UserDao(version, null));
            container.Instance<IClock>(Clock.ClockInstance);

            container.Handler<IDeviceEnvironment>(x => DeviceEnvironment.GetInstance());

            container.Singleton<IStorageManager, StorageManager>();
            container.Singleton<LargeFilesStorageManager>();
            container.Singleton<RouteVideoManager>();
            container.Singleton<FeatureManager>();
            container.Singleton<AppSettingsManager>();
            container.Singleton<MiscDao>();
            container.Singleton<MiscApiManager>();
            container.Singleton<TrainerManager>();

            container.Instance<IDeepLinkReceiver>(DeepLinkReceiverFactory.CreateReceiver());
            container.Singleton<IDeepLinkResolver, SydenorDeepLinkResolver>();
            container.Singleton<DeepLinkProcessor>();

            container.Singleton<ICancellationSourceProvider, CancellationSourceProvider>();
            var cancellationManager = new CancellationManager(container.GetInstance<ICancellationSourceProvider>());
            container.Instance<ICancellationManager>(cancellationManager);
            container.Instance<ICancellationTokenProvider>(cancellationManager);

            container.Singleton<IHttpClientFactory, HttpClientFactory>();
            container.Singleton<HttpRequestManager>();
            container.Singleton<ApiManager>();

            container.Singleton<ICurrentDateTimeProvider, RealDateTimeProvider>();

            container.Singleton<IJwtTokenProvider, JwtTokenProvider>();
            container.Singleton<IJwtTokenDataProvider, JwtTokenDataProvider>();

            var tokenService = new BasicOAuthTokenService(container.GetInstance<IEventAggregator>(),
                container.GetInstance<ICurrentDateTimeProvider>(),
                container.GetInstance<IJwtTokenDataProvider>());
            container.Instance<IOAuthTokenService>(tokenService);
            container.Instance<IOAuthTokenProvider>(tokenService);

            container.Singleton<GlobalDeviceSetsDao>();
            container.Singleton<MainDeviceAdapter>();
            container.Singleton<LogOnceManager>();

            container.Singleton<VersionUpdateInfoDao>();
            container.Singleton<AppVersionManager>();

            container.Singleton<IApiCheckingService, HeadHttpRequestApiCheckingService>();
            container.Singleton<INetworkCheckingManager, NetworkCheckingManager>();

            container.GetInstance<RouteVideoManager>().Init();

            return container;
        }

        /// <summary>
        /// Signs in with email and password as LoginManager does (the token in the token service,
        /// the user's cancellation scope, the user's profile) and puts the user's managers in the
        /// container as UserContainer.Configure creates them; returns the user.
        /// </summary>
        public static async Task<UserData> SignInAsync(SimpleContainer container, string email, string password)
        {
            OAuth2Token token = await new BasicAuthAdapter().LoginByUserCredentialsAsync(email, password);
            var tokenService = container.GetInstance<IOAuthTokenService>();
            tokenService.Init(token, container.GetInstance<ApiManager>().GetOAuthClient());
            container.GetInstance<ICancellationManager>().UserInit();
            UserData user = await new ApiOperationGetUser().SendAsync(true);
            tokenService.SetUserId(user.Id);

            var userManager = new UserManager(user, true);
            container.Instance<IUserManager>(userManager);
            container.Instance(new CareerManager(user.Id, null, container.GetInstance<IOAuthTokenProvider>()));
            var requestManager = container.GetInstance<HttpRequestManager>();
            // AnalyticEventManager does not compile yet: the recording one stands in for it.
            IAnalyticEventManager analytics = container.GetInstance<IAnalyticEventManager>() ?? new RecordingAnalytics();
            container.Instance<ILiveSegmentManager>(new LiveSegmentManager(requestManager));
            container.Instance<ITrialChallengeManager>(new TrialChallengeManager(user.Id, requestManager, analytics, container.GetInstance<AppSettingsManager>(), null));
            container.Instance(new RouteManager(user.Id, userManager.GetSettings().SelectedSportProfile));
            container.Instance(new WorkoutManager(user.Id));
            container.Instance<IChallengeManager>(new ChallengeManager(user.Id));
            container.Instance<IRecombeeManager>(new RecombeeManager(container.GetInstance<IOAuthTokenProvider>()));
            container.Instance(new EventManager(user.Id, requestManager));
            container.Instance(new TrainingPeaksManager(user.Id));
            return user;
        }

        /// <summary>
        /// The user's DeviceSetManager as UserContainer.Configure creates it, over the started
        /// container's MainDeviceAdapter and storage.
        /// </summary>
        public static DeviceSetManager CreateDeviceSetManager(UserData user)
        {
            var buildConfig = IoC.Get<IBuildConfig>();
            var userManager = new UserManager(user, true);
            var userDeviceSetsDao = new UserDeviceSetsDao(user.Id, null);
            IDeviceSetsDao deviceSetsDao = IoC.Get<AppSettingsManager>().Load().UseGlobalBike
                ? IoC.Get<GlobalDeviceSetsDao>()
                : userDeviceSetsDao;

            var mainDeviceAdapter = IoC.Get<MainDeviceAdapter>();
            userManager.UpdateUserSettingByDeviceType(mainDeviceAdapter, buildConfig);

            var deviceSetManager = new DeviceSetManager(
                deviceSetsDao,
                DeviceEnvironment.GetInstance(),
                mainDeviceAdapter,
                userManager,
                AppConfig.SetSourcesTogether,
                buildConfig.IsLorvavoApp ? BaseLorvaVoDeviceAdapter.DefaultDeviceSetData : DeviceSetData.DefaultDeviceSetsData);

            if (AppConfig.ForceSimulatorEnabledOnStartUp)
            {
                deviceSetManager.UseSimulators = AppConfig.ForceSimulatorEnabledOnStartUp;
            }

            return deviceSetManager;
        }
    }
}
