/*
 * Checks how gateway operations sent through HttpRequestManager turn error answers and network
 * failures into exceptions. One test uses a route the test server does not know; the others point
 * the gateway URL at a LocalEndpoint that answers with a chosen status and body. The endpoint
 * belongs to the test instance and is disposed after each test through IDisposable.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http.RequestManager;
using Xunit;

namespace Sydenor.Tests.Backend.Http.RequestManager
{
    /// <summary>
    /// How the gateway operations turn error answers and network failures into exceptions.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class BaseHttpApiOperationTests : IDisposable
    {
        private readonly ServerFixture server;
        private readonly LocalEndpoint endpoint = new LocalEndpoint();

        public BaseHttpApiOperationTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        public void Dispose()
        {
            endpoint.Dispose();
        }

        [Fact]
        public async Task ErrorStatusIsAWrongResponseCarryingTheServersErrorMessage()
        {
            var requests = TestBackend.Start().GetInstance<HttpRequestManager>();

            var error = await Assert.ThrowsAsync<ApiWrongResponseException>(() =>
                new BasicApiGatewayOperation(HttpMethod.Get, "/no-such-route").SendAsync(requests, QueueId.Main));

            // The exception message carries the status name of the answer.
            Assert.Contains("NotFound", error.Message);
        }

        [Theory]
        [InlineData(401, "", typeof(OAuth2InvalidGrantException), "Unauthorized", false)]
        [InlineData(401, "{\"error\":\"invalid_client\"}", typeof(OAuth2InvalidClientException), "Unauthorized", false)]
        [InlineData(401, "{\"error\":\"invalid_grant\",\"error_description\":\"PASSWORD_RESET_REQUIRED\"}", typeof(OAuth2InvalidGrantException), "PASSWORD_RESET_REQUIRED", true)]
        [InlineData(400, "{\"error\":\"invalid_grant\",\"error_description\":\"INVALID_PASSWORD\"}", typeof(OAuth2ErrorException), "INVALID_PASSWORD", false)]
        [InlineData(400, "{\"error\":\"invalid_grant\",\"error_description\":\"token expired\"}", typeof(OAuth2InvalidGrantException), "token expired", false)]
        [InlineData(400, "{\"error\":\"invalid_request\",\"error_description\":\"no scope\"}", typeof(OAuth2ErrorException), "no scope", false)]
        public async Task OAuth2ErrorsOfTheGatewayBecomeTheirOwnExceptions(int status, string body, Type expected, string message, bool passwordReset)
        {
            // The gateway setting is changed before the backend starts so the operation goes to
            // the local endpoint.
            server.UseServerIni("ApiGatewayUrl = " + endpoint.Url);
            endpoint.Answer(status, body);

            Exception error = await Record.ExceptionAsync(() =>
                new BasicApiGatewayOperation(HttpMethod.Post, "/token").SendAsync(TestBackend.Start().GetInstance<HttpRequestManager>(), QueueId.Main));

            Assert.IsType(expected, error);
            Assert.Equal(message, error.Message);
            // Only invalid grant exceptions carry the password reset flag; every other type counts
            // as false.
            Assert.Equal(passwordReset, (error as OAuth2InvalidGrantException)?.PasswordResetRequired ?? false);
        }

        [Fact]
        public async Task TransientAnswerIsTriedOnceMoreAndAFailedNetworkSurfacesAsHttpRequestException()
        {
            server.UseServerIni("ApiGatewayUrl = " + endpoint.Url);
            var requests = TestBackend.Start().GetInstance<HttpRequestManager>();
            // The 503 is tried again once and the second request succeeds, so exactly two requests
            // reach the endpoint.
            endpoint.Answer(503);

            Assert.True(await new BasicApiGatewayOperation(HttpMethod.Get, "/ping").SendAsync(requests, QueueId.Main));
            Assert.Equal(2, endpoint.Requests);

            // A free port has no listener, so the connection fails and surfaces as
            // HttpRequestException.
            server.UseServerIni("ApiGatewayUrl = http://127.0.0.1:" + LocalEndpoint.FreePort() + "/");
            await Assert.ThrowsAsync<HttpRequestException>(() =>
                new BasicApiGatewayOperation(HttpMethod.Get, "/ping").SendAsync(requests, QueueId.Main));
        }
    }
}
