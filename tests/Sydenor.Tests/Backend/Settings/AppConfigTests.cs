/*
 * Checks the order in which AppConfig.Load reads its sources. A sydenor.ini in the application
 * data folder carries the host's full ini text, and one in streaming assets overrides only CdnUrl.
 * So MyWeb must come from the first file and CdnUrl from the second. DataDir follows from
 * persistentDataPath. Whatever the outcome, the finally block puts the server ini back for later
 * tests.
 */
using System.IO;
using PeldaRia.Configurations;
using Sydenor.Backend.Settings;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.Backend.Settings
{
    [Collection(ServerCollection.Name)]
    public class AppConfigTests
    {
        private readonly ServerFixture server;

        public AppConfigTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Every source names the servers' stand-in, so services that the earlier tests left
        /// running keep reaching it; the streaming-assets ini names it as localhost.
        /// </summary>
        [Fact]
        public void LoadReadsBuiltInTextThenDataFolderIniThenStreamingAssetsIni()
        {
            var buildConfig = BuildConfig.GetInstance();
            Assert.Equal(RuntimePlatform.WindowsPlayer, buildConfig.Platform);
            Assert.Equal(Application.persistentDataPath, buildConfig.ApplicationDataPath);

            string localhostCdn = "http://localhost:" + server.Host.Port + "/cdn/";
            try
            {
                File.WriteAllText(Path.Combine(buildConfig.ApplicationDataPath, "sydenor.ini"), "# data folder\n" + server.Host.IniText);
                File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "sydenor.ini"), "CdnUrl = " + localhostCdn + "\n");

                // Clear discards values from an earlier load, so the assertions see only these
                // sources.
                AppConfig.Clear();
                AppConfig.Load();

                Assert.Equal(server.Host.BaseUrl + "web/", AppConfig.MyWeb);
                Assert.Equal(localhostCdn, AppConfig.CdnUrl);
                Assert.Equal(Path.Combine(Application.persistentDataPath, "data"), AppConfig.DataDir);
            }
            finally
            {
                // The ini is restored even when an assertion fails, so later tests in the
                // collection still reach the host.
                server.UseServerIni();
            }
        }
    }
}
