/*
 * Checks AppVersionManager's update check against the windows versions the test server serves.
 * SetWindowsVersions changes those versions under the server data's lock, and each test puts both
 * back to 1.0.0 in finally so later tests see the defaults. A successful check stores the versions
 * through VersionUpdateInfoDao and publishes UpdateAvailableMessage or UpdateRequiredMessage. A
 * failed check leaves both the storage and the messages empty.
 */
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Updater;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.Backend.Updater
{
    [Collection(ServerCollection.Name)]
    public class AppVersionManagerTests
    {
        private readonly ServerFixture server;

        public AppVersionManagerTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        [Fact]
        public async Task UpdateCheckSavesTheCdnVersionsAndAnnouncesAnUpdateWhenThisVersionIsBehind()
        {
            SimpleContainer container = TestBackend.Start();
            // Stored version info is removed so that each check starts from nothing.
            container.GetInstance<VersionUpdateInfoDao>().RemoveAll();
            var messages = new MessageRecorder(container);
            var manager = container.GetInstance<AppVersionManager>();
            try
            {
                // With the server's default versions, the check announces neither an available nor
                // a required update.
                await manager.CheckForUpdateAsync(CancellationToken.None);
                Assert.Empty(messages.Of<UpdateAvailableMessage>());
                Assert.Empty(messages.Of<UpdateRequiredMessage>());

                // A latest version of 1.2.0 with a minimal of 1.0.0 announces an available update
                // but not a required one.
                SetWindowsVersions("1.2.0", "1.0.0");
                await manager.CheckForUpdateAsync(CancellationToken.None);
                Assert.Equal("1.2.0", Assert.Single(messages.Of<UpdateAvailableMessage>()).UpdateInfo.LatestVersion);
                Assert.Empty(messages.Of<UpdateRequiredMessage>());

                // Raising the minimal version to 1.1.0 turns it into a required update while
                // keeping 1.2.0 as the latest.
                SetWindowsVersions("1.2.0", "1.1.0");
                await manager.CheckForUpdateAsync(CancellationToken.None);
                Assert.Equal("1.1.0", Assert.Single(messages.Of<UpdateRequiredMessage>()).UpdateInfo.MinimalVersion);
                Assert.Equal("1.2.0", container.GetInstance<VersionUpdateInfoDao>().Load().LatestVersion);

                // A newly started manager reports a required update from the info the earlier
                // check stored.
                Assert.True(TestBackend.Start().GetInstance<AppVersionManager>().IsRequiredUpdate);
            }
            finally
            {
                SetWindowsVersions("1.0.0", "1.0.0");
            }
        }

        [Theory]
        [InlineData("1.0.0", "1.1.0", "1.0.0", false)]
        [InlineData("1.0.0", "1.0.0", "1.1.0", false)]
        [InlineData("1.2.0", "1.0.0", "1.0.0", true)]
        public async Task UnusableVersionDataOrNoCdnFailsTheCheckWithoutSavingOrAnnouncing(string latest, string minimal, string appVersion, bool cdnDown)
        {
            if (cdnDown)
            {
                // A free port on the loopback address, with nothing listening on it, makes the CDN
                // unreachable.
                server.UseServerIni("CdnUrl = http://127.0.0.1:" + LocalEndpoint.FreePort() + "/cdn/");
            }
            SimpleContainer container = TestBackend.Start();
            container.GetInstance<VersionUpdateInfoDao>().RemoveAll();
            var messages = new MessageRecorder(container);
            // Application.version is global, so it is kept here and restored in finally.
            string version = Application.version;
            try
            {
                SetWindowsVersions(latest, minimal);
                Application.version = appVersion;

                var result = await container.GetInstance<AppVersionManager>().CheckForUpdateAsync(CancellationToken.None);

                Assert.False(result.Succeeded);
                Assert.Null(container.GetInstance<VersionUpdateInfoDao>().Load());
                Assert.Empty(messages.Of<UpdateAvailableMessage>());
                Assert.Empty(messages.Of<UpdateRequiredMessage>());
            }
            finally
            {
                Application.version = version;
                SetWindowsVersions("1.0.0", "1.0.0");
            }
        }

        private void SetWindowsVersions(string latest, string minimal)
        {
            // Edits take the Sync lock of the data the server's request handling reads.
            lock (server.Host.Data.Sync)
            {
                JsonObject windows = server.Host.Data.AppVersions["windows"].AsObject();
                windows["latest_version"] = latest;
                windows["minimal_version"] = minimal;
            }
        }
    }
}
