/*
 * Downloads the River Loop video through the route's download button and works the video manager
 * screen. A finished download is listed and deleted, a running one is cancelled and deleted, and a
 * last download is left to finish. A second test makes the route report a huge size so that the
 * free space dialog appears. Each test deletes the video first, so it starts with no stored video.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Sydenor.Backend.Route.Video;
using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    [Collection(ServerCollection.Name)]
    public class VideoManagerTests : MenuPlayerTest
    {
        /// <summary>
        /// Route id passed to RouteVideoManager and the server's FindRoute.
        /// </summary>
        private const int RiverLoop = 11;

        public VideoManagerTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void DownloadedVideosAreListedADownloadIsCancelledAndAVideoDeleted()
        {
            SignIn(NewRider());
            var videos = Service<RouteVideoManager>();
            // Clears any video a previous test left, so the list shows only this download.
            videos.DeleteVideo(RiverLoop);
            Download();
            OpenMenu("videoButtonView", "River Loop");
            WaitForScreen("Downloaded");
            Click("DeleteButton");
            WaitForScreen("Delete the video?");
            Click("RightButton");
            WaitForScreen("noVideosLabel");
            Click("CloseButton");
            Click("CloseButton");

            // The stand-in sends the video in 0.4 s, well after these few frames.
            Download();
            // Opening the manager while the download runs is expected to show its CancelButton.
            OpenMenu("videoButtonView", "CancelButton");
            Click("CancelButton");
            Click("RightButton");
            // A size of 0 B out of 64 KB shows that the cancel came before any byte was stored.
            Assert.Contains("sizeLabel \"Size: 0 B / 64 KB\"", WaitForScreen("Cancelled"));
            Click("DeleteButton");
            Click("RightButton");
            WaitForScreen("noVideosLabel");
            Click("CloseButton");
            Click("CloseButton");
            Download();
            // The last download is awaited so that no transfer is running when the test ends, and
            // its video is then deleted.
            Until(() => videos.GetVideoDownloadStatus(RiverLoop) == RouteVideoDownloadStatus.Done, "the new download");
            videos.DeleteVideo(RiverLoop);
        }

        [Fact]
        public void AVideoLargerThanTheFreeSpaceShowsItsDialogWhoseManageOpensTheVideoManager()
        {
            JsonObject route = server.Host.Data.FindRoute(RiverLoop);
            lock (server.Host.Data.Sync)
            {
                // 1L << 60 is 1,152,921,504,606,846,976 bytes, more than any disk holds, so the
                // free space check fails.
                route["videoSize"] = 1L << 60;
            }
            try
            {
                SignIn(NewRider());
                Service<RouteVideoManager>().DeleteVideo(RiverLoop);
                Download();
                WaitForScreen("There is not enough free disk space to download the video.");
                Click("RightButton");
                WaitForScreen("noVideosLabel");
            }
            finally
            {
                lock (server.Host.Data.Sync)
                {
                    // Removing the key restores the route's own size for later tests.
                    route.Remove("videoSize");
                }
            }
        }

        private void Download()
        {
            // The button takes clicks once the route's details are there.
            WaitForScreen("DownloadButton");
            // The screen is checked before each click, so the button is not clicked again once the
            // quality screen is up; a click that yields a null reply also ends the wait.
            Until(() => player.DescribeScreen().Contains("VideoQualityButton0") || player.Execute("click DownloadButton") == null, "the video quality screen");
            Click("VideoQualityButton0");
        }
    }
}
