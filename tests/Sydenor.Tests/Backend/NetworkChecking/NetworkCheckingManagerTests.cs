/*
 * Points the ini's ApiUrl at an API host started on an OS-chosen port, with a 1 second checking
 * interval. The test refreshes once while the host answers, then stops the host and refreshes
 * every 100 ms until the status leaves Connected. The recorded NetworkStatusChangedMessage list
 * must hold exactly Connected then ReachableNotConnected. So each change is announced once, and
 * repeated refreshes with an unchanged status publish nothing.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Server;
using Xunit;

namespace Sydenor.Tests.Backend.NetworkChecking
{
    [Collection(ServerCollection.Name)]
    public class NetworkCheckingManagerTests
    {
        private readonly ServerFixture server;

        public NetworkCheckingManagerTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task ConnectedWhileTheApiAnswersAndNotConnectedOnceItStopsEachChangeAnnounced()
        {
            ServerHost api = ServerHost.Start(0);
            server.UseServerIni("ApiUrl = " + api.BaseUrl + "\nApiCheckingInterval = 1\n");
            SimpleContainer container = TestBackend.Start();
            // The recorder is created before the first refresh so that the initial Connected
            // message is captured.
            var messages = new MessageRecorder(container);
            var network = container.GetInstance<INetworkCheckingManager>();

            await network.RefreshAsync();
            Assert.True(network.CurrentStatus.IsNetworkConnected);

            await api.StopAsync();
            var waited = Stopwatch.StartNew();
            // The loop gives up after 10 s, so a status that never changes fails the assertions
            // below instead of hanging.
            while (network.CurrentStatus.IsNetworkConnected && waited.Elapsed.TotalSeconds < 10)
            {
                await Task.Delay(100);
                await network.RefreshAsync();
            }

            Assert.Equal(NetworkCheckingStatusType.ReachableNotConnected, network.CurrentStatus.Status);
            Assert.Equal(new[] { NetworkCheckingStatusType.Connected, NetworkCheckingStatusType.ReachableNotConnected },
                messages.Of<NetworkStatusChangedMessage>().Select(m => m.Status.Status));
        }
    }
}
