/*
 * Checks how the API checking service classifies a probe: any HTTP answer counts as Success, even
 * a 503. A listener that accepts the connection but never replies gives Timeout. A port with
 * nothing listening gives Fail. All three probes use one service instance and the same 500 ms
 * timeout.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Services;
using Sydenor.Backend.NetworkChecking.Model;
using Xunit;

namespace Sydenor.Tests.Backend.NetworkChecking
{
    [Collection(ServerCollection.Name)]
    public class HeadHttpRequestApiCheckingServiceTests
    {
        public HeadHttpRequestApiCheckingServiceTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        [Fact]
        public async Task AnyHttpAnswerIsSuccessNoAnswerInTimeIsTimeoutAndARefusedConnectionIsFail()
        {
            var checker = TestBackend.Start().GetInstance<IApiCheckingService>();
            var timeout = TimeSpan.FromMilliseconds(500);
            // Port 0 lets the OS choose a free port. Accept is never called, so the OS completes
            // the TCP handshake but no HTTP bytes ever come back, which forces the Timeout case.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                using (var endpoint = new LocalEndpoint())
                {
                    endpoint.Answer(503);
                    Assert.Equal(CheckAttemptResultType.Success, (await checker.CheckAsync(new Uri(endpoint.Url), timeout)).Type);
                }
                var silentUri = new Uri("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
                Assert.Equal(CheckAttemptResultType.Timeout, (await checker.CheckAsync(silentUri, timeout)).Type);
                // A connection to a port with no listener is refused at once, so it must be
                // reported as Fail rather than waiting out the timeout.
                var closedUri = new Uri("http://127.0.0.1:" + LocalEndpoint.FreePort() + "/");
                Assert.Equal(CheckAttemptResultType.Fail, (await checker.CheckAsync(closedUri, timeout)).Type);
            }
            finally
            {
                // Stopping in finally releases the port even when an assertion throws.
                silent.Stop();
            }
        }
    }
}
