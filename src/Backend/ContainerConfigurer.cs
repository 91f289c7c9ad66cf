/*
 * Registers the backend services in the Caliburn SimpleContainer, then starts and shuts them down.
 * Configure chooses a PlatformMethods implementation and registers configuration, clock, managers,
 * HTTP, authentication, deep-link and analytics services. Some objects are built by hand so that
 * one instance can serve several registrations or get specific constructor arguments. Start
 * initializes settings, language, platform, AR and route video, and registers services with
 * RefreshManager. Quitting disposes those services. Start and Quitting resolve types that
 * Configure registers, so Configure must run first.
 */
using System;
using Caliburn.Micro;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using AiUnity.NLog.Core;
using PeldaRia.Utils.Clocks;
using BestHTTP.SignalRCore;
using Sydenor.Backend.Api;
using Sydenor.Backend.AR;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.AnalyticsNew.Google;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.DeepLink.Receiver;
using Sydenor.Backend.Http.DeepLink.Resolver;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Login;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Services;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.DateTimeHelper;
using Assets.Scripts.Translation;
using UnityEngine;

namespace Sydenor.Backend
{
    internal class ContainerConfigurer : ContainerConfigurerBase
    {
        /// <summary>
        /// Static, so it exists before any instance and can be used in Configure's first log line.
        /// </summary>
        private static readonly NLogger Log = SydenorLogger.GetLogger(typeof(ContainerConfigurer));

        /// <summary>
        /// The build configuration supplied by the caller; Configure registers it and uses it to
        /// pick the platform and the Lorvavo-only behavior.
        /// </summary>
        private readonly IBuildConfig buildConfig;

        public ContainerConfigurer(IBuildConfig config)
        {
            buildConfig = config;
        }

        public override void Configure(SimpleContainer container)
        {
            // The generic parameter is inferred from the field, so this registers the instance
            // under IBuildConfig.
            container.Instance(buildConfig);

            // Must come before the log line below, which resolves PlatformMethods.
            ConfigurePlatform(container, buildConfig);

            container.Instance<IClock>(Clock.ClockInstance);

            Log.Info("Configuring app backend - version: " + container.GetInstance<PlatformMethods>().GetApplicationVersionWithBuild());

            // Resolving this requires IEventAggregator to be registered already.
            var messenger = container.GetInstance<IEventAggregator>();

            // Created directly so that the same object is registered here and can add its own
            // handlers at the end of Configure.
            var userContainer = new UserContainer(messenger, buildConfig);

            container.Instance(userContainer);

            // A handler runs on every resolve, so each request calls
            // DeviceEnvironment.GetInstance.
            container.Handler<IDeviceEnvironment>(x => DeviceEnvironment.GetInstance());

            container.Singleton<IStorageManager, StorageManager>();
            container.Singleton<FeatureManager>();
            container.Singleton<LargeFilesStorageManager>();
            container.Singleton<AppSettingsManager>();
            container.Singleton<ARManager>();
            container.Singleton<RouteVideoManager>();
            container.Singleton<TrainerManager>();
            container.Singleton<RefreshManager>();
            container.Singleton<MySydenorUris>();
            container.Singleton<SydenorComUrlProvider>();
            container.Singleton<MiscDao>();
            container.Singleton<MiscApiManager>();

            // The factory is called once here, and that one receiver is returned on every resolve.
            container.Instance<IDeepLinkReceiver>(DeepLinkReceiverFactory.CreateReceiver());
	        
	        container.Singleton<IDeepLinkResolver, SydenorDeepLinkResolver>();
            container.Singleton<DeepLinkProcessor>();

            container.Singleton<ICancellationSourceProvider, CancellationSourceProvider>();

            // Built by hand so that one object serves both ICancellationManager and
            // ICancellationTokenProvider. Two Singleton registrations would create two separate
            // objects.
            var cancellationManager = new CancellationManager(container.GetInstance<ICancellationSourceProvider>());
            container.Instance<ICancellationManager>(cancellationManager);
            container.Instance<ICancellationTokenProvider>(cancellationManager);

            container.Singleton<IHttpClientFactory, HttpClientFactory>();
            container.Singleton<HttpRequestManager>();
            container.Singleton<ApiManager>();

            container.Singleton<ICurrentDateTimeProvider, RealDateTimeProvider>();

            container.Singleton<IJwtTokenProvider, JwtTokenProvider>();
            container.Singleton<IJwtTokenDataProvider, JwtTokenDataProvider>();

            // One instance is registered under both IOAuthTokenService and IOAuthTokenProvider, so
            // tokens managed through the service are the ones the provider hands out.
            var tokenService =
                new BasicOAuthTokenService(messenger,
                    container.GetInstance<ICurrentDateTimeProvider>(),
                    container.GetInstance<IJwtTokenDataProvider>());

            container.Instance<IOAuthTokenService>(tokenService);
            container.Instance<IOAuthTokenProvider>(tokenService);

            container.Singleton<ILoginManager, LoginManager>();

            container.Singleton<IAuthenticationProvider, SignalRAuthenticationProvider>();

            container.Singleton<GlobalDeviceSetsDao>();

            container.Singleton<MainDeviceAdapter>();

            if (buildConfig.IsLorvavoApp)
            {
                // Singleton<MainDeviceAdapter>() will not insantiate the class
                // automatically, so this force instantiates it to ensure
                // it is created when this mode is running.
                container.GetInstance<MainDeviceAdapter>();
            }

            container.Singleton<LogOnceManager>();

            container.Singleton<VersionUpdateInfoDao>();
            container.Singleton<AppVersionManager>();

            container.Singleton<I18nUpdateManager>();

            container.Singleton<IApiCheckingService, HeadHttpRequestApiCheckingService>();
            container.Singleton<INetworkCheckingManager, NetworkCheckingManager>();

            container.Singleton<TgManager>();

            container.Singleton<IAnalyticConfig, BasicAnalyticConfig>();
            container.Singleton<IAnalyticsEventIdGenerator, BasicAnalyticsEventIdGenerator>();
            container.Singleton<IAnalyticEventsContainerFactory, BasicAnalyticEventsContainerFactory>();
            container.Singleton<IAnalyticEventManager, AnalyticEventManager>();

            // Wraps a GoogleAnalyticEventPublisher, and all of its dependencies are resolved now,
            // at configure time.
            var persistAnalyticEventPublisher = new PersistAnalyticEventPublisher(
                container.GetInstance<IAnalyticEventsContainerFactory>(),
                container.GetInstance<ICurrentDateTimeProvider>(),
                container.GetInstance<INetworkCheckingManager>(),
                new GoogleAnalyticEventPublisher(
                    container.GetInstance<HttpRequestManager>(),
                    container.GetInstance<IAnalyticEventsContainerFactory>(),
                    container.GetInstance<IAnalyticConfig>(),
                    container.GetInstance<IAnalyticsEventIdGenerator>())
                );

            // Registered under its concrete type, which is how Start and Quitting resolve it.
            container.Instance(persistAnalyticEventPublisher);

            // The handler returns the same object, so resolving the interface and the concrete
            // type gives one shared publisher.
            container.Handler<IAnalyticEventPublisher>(c => persistAnalyticEventPublisher);

            // Create a new instance of autoscan analytics per device and per usage,
            // because of the aggregation of multiple scans, the data needs to be
            // kept separate for each device per each usage.
            container.PerRequest<IAutoscanAnalytics, AutoscanAnalytics>();

            // Runs last, after every shared service it might depend on has been registered.
            userContainer.AddHandlers(container);
        }

        public override void Start(SimpleContainer container)
        {
            var settingsManager = container.GetInstance<AppSettingsManager>();

            // Must run before SetLanguage, which loads and saves through this manager.
            settingsManager.Init(null);

            Http.MediaCache.Init();

            UpdateHelper.CheckAppVersionChanged();

            SetLanguage(settingsManager);

            container.GetInstance<PlatformMethods>().Init();

            container.GetInstance<ARManager>().Init();

            container.GetInstance<RouteVideoManager>().Init();

            // Each service registered below is handed to the shared RefreshManager.
            var refreshManager = container.GetInstance<RefreshManager>();

            refreshManager.Register(container.GetInstance<UserContainer>());
            refreshManager.Register(container.GetInstance<I18nUpdateManager>());
            refreshManager.Register(container.GetInstance<INetworkCheckingManager>());
            refreshManager.Register(container.GetInstance<FeatureManager>());
            refreshManager.Register(container.GetInstance<IOAuthTokenService>());
            refreshManager.Register(container.GetInstance<AppVersionManager>());
            refreshManager.Register(container.GetInstance<MiscApiManager>());
            refreshManager.Register(container.GetInstance<PersistAnalyticEventPublisher>());
        }

        public override void Quitting(SimpleContainer container)
        {
            // RefreshManager is disposed first, before the services registered with it in Start.
            container.GetInstance<RefreshManager>().Dispose();
            container.GetInstance<RouteVideoManager>().Dispose();
            container.GetInstance<MainDeviceAdapter>().Dispose();
            container.GetInstance<FeatureManager>().Dispose();

            // The receiver is typed as an interface and comes from a factory, so it is disposed
            // only if its concrete type implements IDisposable.
            if (container.GetInstance<IDeepLinkReceiver>() is IDisposable dReceiver)
                dReceiver.Dispose();

            // UserContainer has no Dispose call here; RemoveAll is its shutdown step.
            container.GetInstance<UserContainer>().RemoveAll();

            container.GetInstance<ICancellationManager>().Dispose();

            container.GetInstance<IHttpClientFactory>().Dispose();

            container.GetInstance<PersistAnalyticEventPublisher>().Dispose();
        }

        private void ConfigurePlatform(SimpleContainer container, IBuildConfig config)
        {
            // The Lorvavo check comes first, so it overrides whatever the runtime platform is.
            if (config.IsLorvavoApp)
            {
                UsePlatform<LorvavoPlatformMethods>(container);
                return;
            }

            // The editor and player variants of macOS and Windows share one implementation. Any
            // platform not listed throws, which aborts Configure.
            switch (config.Platform)
            {
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    UsePlatform<MacPlatformMethods>(container);
                    break;
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    UsePlatform<WindowsPlatformMethods>(container);
                    break;
                case RuntimePlatform.IPhonePlayer:
                    UsePlatform<IOSPlatformMethods>(container);
                    break;
                case RuntimePlatform.Android:
                    UsePlatform<AndroidPlatformMethods>(container);
                    break;
                case RuntimePlatform.tvOS:
                    // Only tvOS passes a storage manager to UsePlatform, and it reaches UserDao;
                    // the other platforms pass null.
                    UsePlatform<TVOSPlatformMethods>(container, IoC.Get<KeyValueStorageManager>());
                    break;
                default:
                    throw new System.InvalidOperationException("Unsupported platform: " + config.Platform);
            }
        }

        /// <summary>
        /// Registers T as the PlatformMethods singleton and resolves it at once to read the
        /// version. That creates the instance immediately.
        /// </summary>
        private static void UsePlatform<T>(SimpleContainer container, IStorageManager storage = null)
            where T : PlatformMethods
        {
            container.Singleton<PlatformMethods, T>();

            var version = container.GetInstance<PlatformMethods>().GetApplicationVersionWithBuild();

            // The handler captures the version and storage, so each UserDao resolve builds a new
            // UserDao with those same values.
            container.Handler<UserDao>(x => new UserDao(version, storage));
        }

        /// <summary>
        /// Applies the saved language, then saves whatever I18n reports afterwards, so the stored
        /// setting matches the language in use.
        /// </summary>
        private static void SetLanguage(AppSettingsManager settings)
        {
            I18n.Instance.SetLang(settings.Load().Lang);
            settings.Save(data => { data.Lang = I18n.Instance.Lang; });
        }
    }
}
