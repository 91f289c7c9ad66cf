/*
 * Checks app start-up and shutdown through AppBootstrapper. The first test prepares a data folder
 * under the old product name, then runs SystemConfig and Init. It checks that the folder was
 * moved, that the listed services resolve through the static IoC locator, and that a second Init
 * keeps the same instances. The second test starts through TestBackend and logs in. It then waits
 * for refresh ticks to switch on a feature flag and checks that quitting removes the user's
 * services.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Assets.Scripts.Translation;
using BestHTTP.SignalRCore;
using Caliburn.Micro;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AR;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http;
using Sydenor.Backend.Login;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.Backend
{
    [Collection(ServerCollection.Name)]
    public class AppBootstrapperTests
    {
        public AppBootstrapperTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        [Fact]
        public void InitMovesTheOldNamedDataFolderResolvesEveryServiceAndRunsOnce()
        {
            string dataDir = AppConfig.DataDir;
            // Deleting the current data folder means kept.txt can only appear there by being moved
            // from the old folder.
            if (Directory.Exists(dataDir))
            {
                Directory.Delete(dataDir, true);
            }
            // The old folder path is the current one with its product segment replaced by the old
            // name under the same company folder.
            string oldDataDir = dataDir.Replace(Path.Combine(Application.companyName, Application.productName), Path.Combine(Application.companyName, "Sydenor AR"));
            Directory.CreateDirectory(oldDataDir);
            File.WriteAllText(Path.Combine(oldDataDir, "kept.txt"), "kept");

            AppBootstrapper.SystemConfig();
            AppBootstrapper.Init();

            Assert.Equal("kept", File.ReadAllText(Path.Combine(dataDir, "kept.txt")));
            // The old folder's parent is gone too, so the move leaves no empty folder behind under
            // the old name.
            Assert.False(Directory.Exists(Path.GetDirectoryName(oldDataDir)));
            Assert.All(new[]
            {
                typeof(IClock), typeof(PlatformMethods), typeof(UserDao), typeof(UserContainer), typeof(FeatureManager),
                typeof(ARManager), typeof(RouteVideoManager), typeof(TrainerManager), typeof(RefreshManager),
                typeof(IHttpClientFactory), typeof(ILoginManager), typeof(IAuthenticationProvider), typeof(MainDeviceAdapter),
                typeof(AppVersionManager), typeof(I18nUpdateManager), typeof(INetworkCheckingManager), typeof(TgManager),
                typeof(IAnalyticEventManager), typeof(IAnalyticEventPublisher), typeof(IAutoscanAnalytics)
            }, service => Assert.NotNull(IoC.GetInstance(service, null)));
            // After Init the translation language must equal the language stored in the app
            // settings.
            Assert.Equal(I18n.Instance.Lang, IoC.Get<AppSettingsManager>().Load().Lang);

            ILoginManager loginManager = IoC.Get<ILoginManager>();
            // A repeated Init must not register new services: the login manager resolved before it
            // is still the one returned.
            AppBootstrapper.Init();
            Assert.Same(loginManager, IoC.Get<ILoginManager>());
        }

        [Fact]
        public async Task LoginJoinsTheUsersServicesWhichRefreshOnTheTickAndQuitDisposesThem()
        {
            SimpleContainer container = TestBackend.Start(out AppBootstrapper bootstrapper);

            await container.GetInstance<ILoginManager>().LoginByPassword("anna.novak@example.com", "Anna-rides-1", false);
            // RouteManager resolves only while a user is logged in; after Quitting it comes back
            // null.
            Assert.NotNull(container.GetInstance<RouteManager>());
            Assert.True(await container.GetInstance<UserContainer>().MandatoryDataInit(CancellationToken.None));
            var features = container.GetInstance<FeatureManager>();
            // The flag is off right after login and turns on only after a refresh tick, which the
            // poll below waits up to 10 s for.
            Assert.False(features.HasFlag(FeatureFlag.BrazeIntegration));

            container.GetInstance<RefreshManager>().Start();
            var clock = Stopwatch.StartNew();
            while (!features.HasFlag(FeatureFlag.BrazeIntegration) && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                await Task.Delay(20);
            }
            Assert.True(features.HasFlag(FeatureFlag.BrazeIntegration));

            // Quitting is what disposes the logged-in user's services, as the null RouteManager
            // below shows.
            bootstrapper.Quitting(container);
            Assert.Null(container.GetInstance<RouteManager>());
        }
    }
}
