/*
 * Offers a newer version through the test server's version data and drives the update screen. It
 * first uses an installer address whose download fails, then the real one, after which a retry
 * finishes the download. The finally block sets the version back to 1.0.0 and checks again, so
 * later tests are offered no update.
 */
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Sydenor.Backend.Updater;
using Sydenor.UI.Update;
using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    [Collection(ServerCollection.Name)]
    public class UpdateTests : MenuPlayerTest
    {
        public UpdateTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public async Task TheUpdateMessageOpensTheReleaseNotesAndAFailedDownloadIsTriedAgainUntilTheInstallerIsThere()
        {
            SignIn(NewRider());
            // windows is the server's own version object, so SetVersion changes what the next
            // check receives.
            JsonObject windows = server.Host.Data.AppVersions["windows"].AsObject();
            // The real installer address is kept so it can be put back in the second step and in
            // finally.
            string installer = (string)windows["install_url"];
            try
            {
                // The download from this address fails, which is why the screen is expected to
                // offer Try again.
                SetVersion(windows, "1.1.0", server.Host.BaseUrl + "cdn/update/missing.exe");
                await Service<AppVersionManager>().CheckForUpdateAsync(default);
                Click("ActionButton");
                WaitForScreen("• Faster rides.");
                WaitForScreen("Try again");

                SetVersion(windows, "1.1.0", installer);
                await Service<AppVersionManager>().CheckForUpdateAsync(default);
                Click("Try again");
                WaitForScreen("Install");
                Assert.Equal(InstallerFileDownloadStatus.Downloaded, Service<AppVersionManager>().InstallerDownloadStatus);
                // A single UpdateScreen shows that the retry reused the open screen and did not
                // add a second one.
                Assert.Single(player.Canvas.GetComponentsInChildren<UpdateScreen>(true));
            }
            finally
            {
                SetVersion(windows, "1.0.0", installer);
                await Service<AppVersionManager>().CheckForUpdateAsync(default);
            }
        }

        private void SetVersion(JsonObject versions, string version, string installUrl)
        {
            lock (server.Host.Data.Sync)
            {
                versions["latest_version"] = version;
                versions["install_url"] = installUrl;
                // Version 1.0.0 gets its own note, and any other version gets the line the update
                // screen is checked for.
                versions["release_notes"] = new JsonObject { ["en"] = new JsonArray(version == "1.0.0" ? "First version." : "Faster rides.") };
            }
        }
    }
}
