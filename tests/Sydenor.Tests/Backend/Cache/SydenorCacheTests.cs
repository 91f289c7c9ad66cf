/*
 * Checks a file cache built by SydenorCacheBuilder with the avatar asset item provider against the
 * CDN of the fake server. The cache downloads a file and keeps it when a forced refresh finds it
 * unchanged. It downloads again once the server's file changes, and evicts the least recently used
 * file when over its size limit. The limit is one byte below the two files' combined size, so only
 * one of them can stay.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar.CacheItemProvider;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using Xunit;

namespace Sydenor.Tests.Backend.Cache
{
    [Collection(ServerCollection.Name)]
    public class SydenorCacheTests
    {
        private readonly ServerFixture server;

        public SydenorCacheTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        /// <summary>
        /// Built as AvatarAssetManager builds its CDN file caches.
        /// </summary>
        [Fact]
        public async Task FileIsServedFromCacheRefreshedByETagAndTheLeastRecentlyUsedEvictedOverTheSizeLimit()
        {
            SimpleContainer container = TestBackend.Start();
            var now = container.GetInstance<ICurrentDateTimeProvider>();
            // Sizes come from the server's own JSON serialisation of the served data, so they
            // match the bytes the cache stores.
            long versionsSize = Encoding.UTF8.GetByteCount(server.Host.Data.ToJson(server.Host.Data.AppVersions));
            long contactSize = Encoding.UTF8.GetByteCount(server.Host.Data.ToJson(server.Host.Data.SupportContact));
            // A zero force-refresh time limit lets each forced refresh below reach the server;
            // WithoutUser keeps the cache unscoped.
            ISydenorCache<string> cache = SydenorCacheBuilder<string>.GetBuilder("cache_test",
                    setup => new BasicAvatarAssetCacheItemProvider(AppConfig.CdnUrl, now, setup))
                .WithoutUser()
                .WithForceRefreshTimeLimit(TimeSpan.Zero)
                .WithTotalSize(versionsSize + contactSize - 1)
                .Build();
            try
            {
                string versions = await cache.GetAsync("app-versions.json");
                Assert.Contains("\"latest_version\":\"1.0.0\"", File.ReadAllText(versions));

                // Overwriting the cached file shows whether a refresh downloaded it again: it
                // still reads "kept" when the server reports it unchanged.
                File.WriteAllText(versions, "kept");
                await cache.GetForceRefreshAsync("app-versions.json");
                Assert.Equal("kept", File.ReadAllText(versions));

                // The new version has as many bytes as the old one, so the size computed above
                // still holds after the refresh.
                SetWindowsLatestVersion("1.0.1");
                // A plain get serves the cached file even though the server's content changed.
                Assert.Equal("kept", File.ReadAllText(await cache.GetAsync("app-versions.json")));
                await cache.GetForceRefreshAsync("app-versions.json");
                Assert.Contains("\"latest_version\":\"1.0.1\"", File.ReadAllText(versions));

                string contact = await cache.GetAsync("contact/support_contact.json");
                // The two files exceed the limit by one byte, so the older-used versions file is
                // evicted and the contact file stays.
                await cache.CleanOversizeItemsAsync();
                Assert.False(File.Exists(versions));
                Assert.True(File.Exists(contact));
            }
            finally
            {
                // Restoring the version in finally keeps later tests in the collection seeing the
                // original data.
                SetWindowsLatestVersion("1.0.0");
            }
        }

        private void SetWindowsLatestVersion(string version)
        {
            lock (server.Host.Data.Sync)
            {
                server.Host.Data.AppVersions["windows"]["latest_version"] = version;
            }
        }
    }
}
