/*
 * Signs a test user into a started backend, fetches route 11's detail and takes ARManager through
 * its whole AR flow in one test: it gets the route's AR file, loads it with a progress callback,
 * lists and downloads jerseys, then counts texture loads. Progress reports collect in a queue. The
 * downloads are seen through a MessageRecorder of JerseyDownloadedMessage, and Until polls for
 * them because they finish asynchronously. The constructor sets up the fixture's server before the
 * container starts.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.AR;
using Sydenor.Backend.AR;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Xunit;

namespace Sydenor.Tests.Backend.AR
{
    [Collection(ServerCollection.Name)]
    public class ARManagerTests
    {
        public ARManagerTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        [Fact]
        public async Task TheRoutesARDataLoadsWithPanoramasAndModelsAndJerseysAreListedDownloadedAndTheirTexturesCounted()
        {
            SimpleContainer container = TestBackend.Start();
            await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var messages = new MessageRecorder(container);
            var ar = container.GetInstance<ARManager>();
            RouteInfoData river = (await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(11)).RouteInfo;

            // A ConcurrentQueue lets the callback add steps from any thread without a lock.
            var progress = new ConcurrentQueue<(LoadARDataProgress, float)>();
            string file = await ar.GetARFileAsync(river, CancellationToken.None);
            ARData data = await ar.LoadARData(file, CancellationToken.None, (step, done) => progress.Enqueue((step, done)));
            Assert.Equal(15000, data.Route.CameraPositions.Length);
            Assert.True(File.Exists(Assert.Single(data.Panoramas).url));
            Assert.Equal(new[] { "tree", "tree", "barn" }, data.Objects.Select(o => o.ArName));
            // Distinct keeps first-seen order, so this checks that the three steps begin in this
            // order, while each step may report several fractions.
            Assert.Equal(new[] { LoadARDataProgress.LoadingARFile, LoadARDataProgress.LoadingPanoramas, LoadARDataProgress.LoadingModels },
                progress.Select(p => p.Item1).Distinct());
            Assert.Contains((LoadARDataProgress.LoadingModels, 1f), progress);
            // Two model files are expected for three objects, matching the two distinct names
            // "tree" and "barn".
            Assert.Equal(2, Directory.GetFiles(Path.Combine(AppConfig.LargeDataDir, "models"), "model*").Length);

            var jerseys = await ar.GetJerseyList();
            Assert.Equal(new[] { (1, false), (12, false), (205, true) }, jerseys.Select(j => (j.Id, j.Locked)));
            await Until(() => messages.Of<JerseyDownloadedMessage>().Count == 3);
            // Loads are counted: two loads of jersey 12 need two unloads before IsTexturesLoaded
            // turns false. Jersey 99 is not in the list, so nothing loads and the out flag stays
            // false.
            ar.LoadModelTextures(12, out bool referenced);
            Assert.True(referenced && ar.IsTexturesLoaded(12));
            ar.LoadModelTextures(12, out referenced);
            ar.UnloadModelTextures(12);
            Assert.True(ar.IsTexturesLoaded(12));
            ar.UnloadModelTextures(12);
            Assert.False(ar.IsTexturesLoaded(12));
            ar.LoadModelTextures(99, out referenced);
            Assert.False(referenced || ar.IsTexturesLoaded(99));
        }

        /// <summary>
        /// Polls every 5 ms for up to 10 s, then asserts once more, so a condition met just at the
        /// deadline still passes.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                await Task.Delay(5);
            }
            Assert.True(condition(), "Not reached in 10 s");
        }
    }
}
