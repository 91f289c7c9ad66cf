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
        [Fact]
        public void LoadReadsBuiltInTextThenDataFolderIniThenStreamingAssetsIni()
        {
            var buildConfig = BuildConfig.GetInstance();
            Assert.Equal(RuntimePlatform.WindowsPlayer, buildConfig.Platform);
            Assert.Equal(Application.persistentDataPath, buildConfig.ApplicationDataPath);

            File.WriteAllText(Path.Combine(buildConfig.ApplicationDataPath, "sydenor.ini"),
                "# data folder\nMyWeb = http://127.0.0.1:5080/my\nCdnUrl = http://127.0.0.1:5080/data-cdn\n");
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "sydenor.ini"),
                "CdnUrl = http://127.0.0.1:5080/cdn\n");

            AppConfig.Clear();
            AppConfig.Load();

            Assert.Equal("http://127.0.0.1:5080/my", AppConfig.MyWeb);
            Assert.Equal("http://127.0.0.1:5080/cdn", AppConfig.CdnUrl);
            Assert.Equal("https://sydenor.example", AppConfig.SydenorComUrl);
            Assert.Equal(Path.Combine(Application.persistentDataPath, "data"), AppConfig.DataDir);
        }
    }
}
