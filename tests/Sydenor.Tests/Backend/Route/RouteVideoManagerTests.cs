/*
 * Downloads the first video of route 11 through RouteVideoManager and checks its bookkeeping. A
 * second start for the same route is refused, pause and resume change the status, and a resumed
 * download ends at the size given in the route info. Deleting removes the file. The second test
 * checks that the free space offered for a new video leaves out what a paused download still
 * needs. Status and progress change in the background, so both tests poll.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.IO;
using Xunit;

namespace Sydenor.Tests.Backend.Route
{
    [Collection(ServerCollection.Name)]
    public class RouteVideoManagerTests
    {
        public RouteVideoManagerTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        [Fact]
        public async Task ARouteVideoDownloadStartsOnceAndOnePausedAtOnceResumesToTheWholeFile()
        {
            SimpleContainer container = TestBackend.Start();
            await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            RouteInfoData river = (await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(11)).RouteInfo;
            var videos = container.GetInstance<RouteVideoManager>();

            Assert.True(videos.StartVideoDownloadAsync(11, river.Videos[0], SportFlags.Cycling, river.Name));
            // A download for route 11 is already under way, so the same start returns false
            // instead of starting a second one.
            Assert.False(videos.StartVideoDownloadAsync(11, river.Videos[0], SportFlags.Cycling, river.Name));
            videos.PauseVideoDownload(11);
            await Until(() => videos.GetVideoDownloadStatus(11) == RouteVideoDownloadStatus.Paused);
            Assert.True(videos.ResumeVideoDownloadAsync(11));
            await Until(() => videos.GetVideoDownloadStatus(11) == RouteVideoDownloadStatus.Done);
            Assert.True(videos.IsValidVideoFile(11));
            // DownloadedBytes equal to the stated size shows that the resumed download reached the
            // whole file.
            Assert.Equal(river.Videos[0].Size, videos.GetVideoDownloadProgress(11).DownloadedBytes);
            Assert.True(videos.DeleteVideo(11));
            Assert.False(videos.ContainsVideoFile(11));
        }

        /// <summary>
        /// The route screen refuses a download larger than this free space (its dialog waits for
        /// the UI step): the drive's free space less what started downloads still need.
        /// </summary>
        [Fact]
        public async Task TheFreeSpaceForAVideoKeepsWhatAPausedDownloadStillNeeds()
        {
            SimpleContainer container = TestBackend.Start();
            await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            RouteInfoData river = (await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(11)).RouteInfo;
            var videos = container.GetInstance<RouteVideoManager>();
            // The drive reading uses the same folder and KeepDriveSpaceBytes, so it can be
            // compared directly with the manager's figure.
            Func<long> drive = () => FilesystemUtils.GetFreeSpace(AppConfig.LargeDataDir, AppConfig.KeepDriveSpaceBytes);

            Assert.True(videos.StartVideoDownloadAsync(11, river.Videos[0], SportFlags.Cycling, river.Name));
            // Waiting for some bytes before pausing makes the remaining need smaller than the
            // file, so the range below can hold.
            await Until(() => videos.GetVideoDownloadProgress(11).DownloadedBytes > 0);
            videos.PauseVideoDownload(11);
            await Until(() => videos.GetVideoDownloadStatus(11) == RouteVideoDownloadStatus.Paused);
            // Worked example: a 10 MB video paused after 4 MB still needs 6 MB.
            long needed = river.Videos[0].Size - videos.GetVideoDownloadProgress(11).DownloadedBytes;
            Assert.InRange(needed, 1, river.Videos[0].Size - 1);
            // The drive's free space changes as anything writes to it (the manager's own log too):
            // compare with a reading taken just before the manager's.
            await Until(() => drive() is long before && before - videos.GetFreeSpaceForVideoDownload() == needed);
            Assert.True(videos.DeleteVideo(11));
        }

        /// <summary>
        /// reached keeps the last evaluation, so the assertion reports that result without calling
        /// a condition whose value may have changed since, such as a drive reading.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            bool reached;
            while (!(reached = condition()) && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                await Task.Delay(5);
            }
            Assert.True(reached, "Not reached in 10 s");
        }
    }
}
