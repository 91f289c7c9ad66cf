/*
 * Checks how a minimal ApiOperation subclass, Ping, turns a local endpoint's error answers and
 * connection failures into exceptions. The constructor points ApiUrl at a fresh LocalEndpoint for
 * each test instance, and Dispose closes it afterwards.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Xunit;

namespace Sydenor.Tests.Backend.Api
{
    /// <summary>
    /// How the legacy REST API operations turn error answers and network failures into exceptions.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class ApiOperationTests : IDisposable
    {
        private readonly ServerFixture server;
        private readonly LocalEndpoint endpoint = new LocalEndpoint();

        public ApiOperationTests(ServerFixture server)
        {
            this.server = server;
            // This ini line sends every operation's request to this class's own endpoint instead
            // of the fixture's server.
            server.UseServerIni("ApiUrl = " + endpoint.Url);
            // The operations take ApiManager and the token provider from the container.
            TestBackend.Start();
        }

        public void Dispose()
        {
            endpoint.Dispose();
        }

        /// <summary>
        /// Each case gives status, body, expected exception type, code and message. A 409 takes its
        /// code from the JSON body (1234), not the HTTP status. A non-JSON 500 falls back to the
        /// status code and its name. A 401 becomes an OAuth2 exception that carries no API error.
        /// </summary>
        [Theory]
        [InlineData(404, "{\"code\":404,\"message\":\"Not found: GET /ping\"}", typeof(ApiNotFoundErrorException), 404, "Not found: GET /ping")]
        [InlineData(409, "{\"code\":1234,\"message\":\"taken\"}", typeof(ApiErrorException), 1234, "taken")]
        [InlineData(500, "oops", typeof(ApiErrorException), 500, "InternalServerError")]
        [InlineData(401, "", typeof(OAuth2InvalidGrantException), 0, null)]
        public async Task ErrorAnswersBecomeExceptionsCarryingTheServersError(int status, string body, Type expected, int code, string message)
        {
            endpoint.Answer(status, body);
            var ping = new Ping();

            Exception error = await Record.ExceptionAsync(() => ping.SendAsync());

            Assert.IsType(expected, error);
            // For the 401 case the cast yields null, so the code defaults to 0 and the message to
            // null, matching that row's data.
            Assert.Equal(code, (error as ApiErrorException)?.Error.Code ?? 0);
            Assert.Equal(message, (error as ApiErrorException)?.Error.Message);
        }

        [Fact]
        public async Task NoConnectionIsApiNetworkException()
        {
            // Nothing listens on a free port, so the request cannot connect.
            server.UseServerIni("ApiUrl = http://127.0.0.1:" + LocalEndpoint.FreePort() + "/");
            await Assert.ThrowsAsync<ApiNetworkException>(() => new Ping().SendAsync());
            // With doNotThrowException set, the same failure comes back as false instead of an
            // exception.
            Assert.False(await new Ping().SendAsync(CancellationToken.None, doNotThrowException: true));
        }

        private sealed class Ping : ApiOperation
        {
            /// <summary>
            /// Only the path is overridden, so the request goes to the configured ApiUrl plus
            /// "/ping".
            /// </summary>
            protected override string Uri => "/ping";
        }
    }
}
