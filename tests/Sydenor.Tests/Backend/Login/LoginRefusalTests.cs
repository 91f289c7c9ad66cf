/*
 * Creates accounts in the server fixture's data with a flag set, then checks how refusals come
 * back. Through ILoginManager they arrive as a BackendException carrying the service's message.
 * Through BasicAuthAdapter, BasicUserPersistService and GetAccessTokenOperation they arrive as
 * OAuth2 or API exceptions, which HandleAuthException turns into user messages. A password-reset
 * refusal passes through unchanged, while a wrong password, a disabled account and a duplicate
 * email become new exceptions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.Login.ApiOperations;
using Sydenor.Server;
using Xunit;

namespace Sydenor.Tests.Backend.Login
{
    /// <summary>
    /// How refusals of the sign-in service (the program's login) and of the legacy API's token
    /// endpoint (BasicAuthAdapter, token refresh) become exceptions and messages.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class LoginRefusalTests
    {
        /// <summary>
        /// The password of every account made by NewUser; the wrong-password cases use other
        /// values.
        /// </summary>
        private const string Password = "Secret-9";

        private readonly ServerFixture server;

        public LoginRefusalTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        [Fact]
        public async Task TheSignInServiceRefusesADisabledAccountWithItsMessage()
        {
            var login = TestBackend.Start().GetInstance<ILoginManager>();
            // A fresh account flagged as disabled, so no other test's logins touch it.
            string disabled = NewUser("disabled");

            Assert.Equal("This account has been disabled.", (await Assert.ThrowsAsync<BackendException>(() => login.LoginByPassword(disabled, Password, false))).Message);
            Assert.False(login.IsLogged);
        }

        [Fact]
        public async Task TokenEndpointRefusalsMapToTheirExceptionsAndMessages()
        {
            // Started for the services it registers, such as the HttpRequestManager read through
            // IoC below; the container itself is not kept.
            TestBackend.Start();
            var adapter = new BasicAuthAdapter();
            string disabled = NewUser("disabled");
            string reset = NewUser("passwordResetRequired");

            // With a wrong password, the reset-flagged account is refused like any wrong password.
            // The reset flag shows only once the password is right.
            var wrong = await Assert.ThrowsAsync<OAuth2ErrorException>(() => adapter.LoginByUserCredentialsAsync(reset, "Secret-0"));
            Assert.Equal("Invalid email or password.", adapter.HandleAuthException(wrong, AuthType.EmailPass).Message);
            var off = await Assert.ThrowsAsync<OAuth2ErrorException>(() => adapter.LoginByUserCredentialsAsync(disabled, Password));
            Assert.Equal("This account has been disabled.", adapter.HandleAuthException(off, AuthType.EmailPass).Message);
            var resetRequired = await Assert.ThrowsAsync<OAuth2InvalidGrantException>(() => adapter.LoginByUserCredentialsAsync(reset, Password));
            Assert.True(resetRequired.PasswordResetRequired);
            // HandleAuthException returns this very exception, so the caller can still read
            // PasswordResetRequired.
            Assert.Same(resetRequired, adapter.HandleAuthException(resetRequired, AuthType.EmailPass));
            // Any other invalid grant, e.g. an unknown refresh token, only asks to sign in again.
            var unknown = await Assert.ThrowsAsync<OAuth2InvalidGrantException>(() => new BasicUserPersistService().Refresh("unknown", CancellationToken.None));
            Assert.False(unknown.PasswordResetRequired);
            // With an empty ClientId, the token endpoint refuses the client itself. That gives
            // OAuth2InvalidClientException rather than an invalid grant.
            var noClient = new GetAccessTokenOperation(reset, Password, new OAuth2Config { ClientId = "" });
            await Assert.ThrowsAsync<OAuth2InvalidClientException>(() => noClient.SendAsync(IoC.Get<HttpRequestManager>(), QueueId.ServiceRequests));

            // The reset-flagged email already has an account, so signing up again with it is
            // refused.
            var duplicate = await Assert.ThrowsAsync<ApiErrorException>(() => adapter.SignUpByUserCredentialsAsync(reset, Password));
            Assert.Equal(4081, duplicate.Error.Code);
            Assert.StartsWith("An account with this email already exists.", adapter.HandleAuthException(duplicate, AuthType.EmailPass).Message);
        }

        /// <summary>
        /// A new account of the servers' stand-in with the given flag set.
        /// </summary>
        private string NewUser(string flag)
        {
            string email = NewEmail();
            // The server keeps running while the test writes, so the new user is created under
            // data.Sync.
            DataStore data = server.Host.Data;
            lock (data.Sync)
            {
                // CreateUser returns an object indexed by flag name; setting the given flag to
                // true marks the account.
                data.CreateUser(email, Password)[flag] = true;
            }
            return email;
        }

        private static string NewEmail()
        {
            return "rider-" + Guid.NewGuid().ToString("N") + "@example.com";
        }
    }
}
