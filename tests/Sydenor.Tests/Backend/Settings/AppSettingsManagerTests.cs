/*
 * Checks that settings written through AppSettingsManager outlive a backend restart and that each
 * accepted save publishes one AppSettingsChangedMessage. Each test builds its container with
 * TestBackend.Start, and a second Start acts as the next run, reading only what the first stored.
 */
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Xunit;

namespace Sydenor.Tests.Backend.Settings
{
    [Collection(ServerCollection.Name)]
    public class AppSettingsManagerTests
    {
        public AppSettingsManagerTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        [Fact]
        public void SettingsSavedInOneRunAreLoadedInTheNextAndEachSaveIsAnnounced()
        {
            SimpleContainer container = TestBackend.Start();
            // Stored settings are cleared first, so Init's argument is what gets stored and
            // nothing from an earlier test reaches Load.
            new AppSettingsDao().RemoveAll();
            var messages = new MessageRecorder(container);
            var settings = container.GetInstance<AppSettingsManager>();

            settings.Init(new AppSettingsData { Lang = "cs" });
            settings.Save(data => data.VideoQuality = 1080);

            Assert.Equal(1080, Assert.Single(messages.Of<AppSettingsChangedMessage>()).Data.VideoQuality);

            var restarted = TestBackend.Start().GetInstance<AppSettingsManager>();
            // The restarted manager is given a different language, yet Load still returns cs, so a
            // stored record wins over Init's argument once one exists.
            restarted.Init(new AppSettingsData { Lang = "de" });
            AppSettingsData loaded = restarted.Load();
            Assert.Equal("cs", loaded.Lang);
            Assert.Equal(1080, loaded.VideoQuality);
        }

        [Fact]
        public void SaveIfWritesAndAnnouncesOnlyWhenTheChangeIsAccepted()
        {
            SimpleContainer container = TestBackend.Start();
            var messages = new MessageRecorder(container);
            var settings = container.GetInstance<AppSettingsManager>();
            settings.Init();

            // The delegate changes GraphicsQuality to 0 but returns false, so the change must be
            // neither written nor announced.
            settings.SaveIf(data =>
            {
                data.GraphicsQuality = 0;
                return false;
            });

            Assert.Empty(messages.Of<AppSettingsChangedMessage>());
            // A new container reads from storage, so a nonzero value here shows the rejected
            // change never reached it.
            Assert.NotEqual(0, TestBackend.Start().GetInstance<AppSettingsManager>().Load().GraphicsQuality);
        }
    }
}
