/*
 * Exercises ILoginManager against the shared server fixture: sign-up, password login and its
 * failures, remembered users across restarts, logout, and token refresh. Each test starts a fresh
 * backend container with TestBackend.Start and reads services such as IUserManager and
 * IOAuthTokenService back from that container. The remember-me round runs on MainThreadContext, a
 * single-thread SynchronizationContext. It polls the stored settings with Until because tokens are
 * persisted some time after the calls that cause them. RefusedClient replaces the refresh service
 * to drive the forced-logout path.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Firebase;
using Firebase.Auth;
using Sydenor.Backend;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Login;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Xunit;

namespace Sydenor.Tests.Backend.Login
{
    [Collection(ServerCollection.Name)]
    public class LoginManagerTests
    {
        /// <summary>
        /// A seeded account; the tests expect its user id to be 1.
        /// </summary>
        private const string AnnaEmail = "anna.novak@example.com";
        private const string AnnaPassword = "Anna-rides-1";

        private readonly ServerFixture server;

        public LoginManagerTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        [Fact]
        public async Task SignUpMakesANewAccountAndASecondSignUpWithItsEmailFails()
        {
            SimpleContainer container = TestBackend.Start();
            var login = container.GetInstance<ILoginManager>();
            // A GUID-based email, so the account is new on every run against the same server data.
            string email = NewEmail();

            LoggedUserInfo info = await login.SignUpAsync(email, "Secret-1", false);
            Assert.Equal(email, info.Data.Email);
            // A fresh sign-up is logged in at once, even though its account is not yet set up.
            Assert.False(info.Data.AccountSet);
            Assert.Equal(info.Data.Id, login.LoggedUserId);
            Assert.Equal(email, container.GetInstance<IUserManager>().GetUser().Email);

            // Logging out first lets the refused second sign-up also show that a failure leaves
            // nobody logged in.
            login.Logout();
            var duplicate = await Assert.ThrowsAsync<BackendException>(() => login.SignUpAsync(email, "Secret-2", false));
            // Only the start of the message is checked, so any text the backend appends after it
            // is allowed.
            Assert.StartsWith("An account with this email already exists.", duplicate.Message);
            Assert.False(login.IsLogged);
        }

        [Fact]
        public async Task LoginWithEmailAndPasswordAndAWrongOrEmptyCredentialFails()
        {
            SimpleContainer container = TestBackend.Start();
            var login = container.GetInstance<ILoginManager>();

            LoggedUserInfo info = await login.LoginByPassword(AnnaEmail, AnnaPassword, false);
            Assert.Equal("anna.novak", info.Data.Username);
            Assert.Equal(1, login.LoggedUserId);
            login.Logout();

            var wrong = await Assert.ThrowsAsync<BackendException>(() => login.LoginByPassword(AnnaEmail, "Anna-rides-2", false));
            Assert.Equal("Invalid email or password.", wrong.Message);
            // The sign-in service refuses an empty email itself, without asking the server.
            var empty = await Assert.ThrowsAsync<BackendException>(() => login.LoginByPassword("", AnnaPassword, false));
            // The inner exception comes from the sign-in client, and its ErrorCode is compared
            // with the AuthError value cast to int.
            Assert.Equal((int)AuthError.MissingEmail, Assert.IsType<FirebaseException>(empty.InnerException).ErrorCode);
            Assert.False(login.IsLogged);
        }

        [Fact]
        public Task ARememberedUserIsLoggedInAgainOnTheNextStartUntilForgotten()
        {
            // TaskScheduler.FromCurrentSynchronizationContext needs a current context, so the
            // whole round runs on MainThreadContext's thread, where one is set.
            return MainThreadContext.Run(RememberMeRoundAsync);
        }

        private static async Task RememberMeRoundAsync()
        {
            var login = (LoginManager)TestBackend.Start().GetInstance<ILoginManager>();
            string email = NewEmail();
            // The third argument is true here, unlike in the other tests, and the round then waits
            // for a remember-me token to appear in this user's stored settings.
            int id = (await login.SignUpAsync(email, "Secret-3", true)).Data.Id;
            // Until polls because the token is written after SignUpAsync returns. The value is
            // kept so the next write can be told apart from it.
            string persisted = await Until(() => RememberMe(id));

            // A second TestBackend.Start plays the program's next start. It sees the same stored
            // settings, so the last user can be restored.
            var again = (LoginManager)TestBackend.Start().GetInstance<ILoginManager>();
            Assert.Equal(email, (await again.LoginLastLoggedUser()).Data.Email);
            Assert.Equal(id, again.LoggedUserId);
            Assert.Contains(again.GetRememberedUsers(), u => u.Id == id);
            // Each restore persists a new token later; wait for it before the next step.
            persisted = await Until(() => RememberMe(id) is string p && p != persisted ? p : null);

            // Logout forgets who was last logged in but keeps the remember-me entry, as the two
            // assertions that follow show.
            again.Logout();
            Assert.Null(await again.LoginLastLoggedUser());
            Assert.Equal(id, (await again.LoginUserById(id)).Data.Id);
            // As above, the login by id persists a new token later. Waiting for it keeps that
            // write ahead of RemoveRememberMe.
            await Until(() => RememberMe(id) is string p && p != persisted ? p : null);
            again.RemoveRememberMe(id);
            Assert.DoesNotContain(again.GetRememberedUsers(), u => u.Id == id);
            again.Logout();
            // Once the entry is removed, the id no longer signs in, and the call gives null rather
            // than throwing.
            Assert.Null(await again.LoginUserById(id));
        }

        [Fact]
        public async Task LogoutDropsTheTokensAndTheUsersServices()
        {
            SimpleContainer container = TestBackend.Start();
            await TestBackend.SignInAsync(container, AnnaEmail, AnnaPassword);
            // Cast to the concrete service to reach HasUserToken and, in the next test,
            // GetOAuth2Token, Init and TokenExpiration.
            var tokens = (BasicOAuthTokenService)container.GetInstance<IOAuthTokenService>();
            Assert.True(tokens.HasUserToken);

            container.GetInstance<ILoginManager>().Logout();
            Assert.False(tokens.HasUserToken);
            Assert.False(container.GetInstance<ILoginManager>().IsLogged);
            // Logout unregisters the per-user services, so the container then returns null for
            // them.
            Assert.Null(container.GetInstance<IUserManager>());
            Assert.Null(container.GetInstance<RouteManager>());
            // With the user tokens gone, a request for an access token fails as an invalid grant.
            await Assert.ThrowsAsync<OAuth2InvalidGrantException>(() => tokens.GetAccessTokenAsync(CancellationToken.None));
        }

        [Fact]
        public async Task AnExpiredTokenIsRefreshedBeforeARequestAndARefusedClientForcesLogout()
        {
            SimpleContainer container = TestBackend.Start();
            // Subscribed before sign-in, so it records every message published from then on,
            // including the forced logout.
            var messages = new MessageRecorder(container);
            await TestBackend.SignInAsync(container, AnnaEmail, AnnaPassword);
            var tokens = (BasicOAuthTokenService)container.GetInstance<IOAuthTokenService>();
            var users = container.GetInstance<IUserManager>();

            // Backdating the expiry by a second makes the next authorized request refresh the
            // token first. GetEstimatedUserFtp serves as that request, and the new expiry lies in
            // the future.
            tokens.GetOAuth2Token().ExpiredAt = DateTimeUtils.Now.AddSeconds(-1);
            Assert.Equal(155, await users.GetEstimatedUserFtp());
            Assert.True(tokens.TokenExpiration > DateTimeUtils.Now);

            // Init keeps the current token but swaps in RefusedClient as the refresh service, so
            // the next refresh throws invalid_client.
            tokens.Init(tokens.GetOAuth2Token(), new RefusedClient());
            tokens.GetOAuth2Token().ExpiredAt = DateTimeUtils.Now.AddSeconds(-1);
            // The refused refresh does not throw here. The call gives 0, an ApiForceLogoutMessage
            // flagged InvalidClient is published for user 1, and the user token is dropped.
            Assert.Equal(0, await users.GetEstimatedUserFtp());
            ApiForceLogoutMessage logout = messages.Of<ApiForceLogoutMessage>().Single();
            Assert.True(logout.InvalidClient);
            Assert.Equal(1, logout.UserId);
            Assert.False(tokens.HasUserToken);
        }

        private static string NewEmail()
        {
            // The "N" format gives 32 hex digits without hyphens, so each email is unique.
            return "rider-" + Guid.NewGuid().ToString("N") + "@example.com";
        }

        private static string RememberMe(int userId)
        {
            // Reads the stored settings straight through the DAO. Missing settings and an empty
            // token both count as nothing yet, which keeps Until polling.
            string rememberMe = IoC.Get<UserDao>().LoadSettings(userId)?.RememberMe;
            return string.IsNullOrEmpty(rememberMe) ? null : rememberMe;
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 s until value gives non-null, then calls value once more
        /// for the result. If that read is still null, it throws TimeoutException.
        /// </summary>
        private static async Task<T> Until<T>(Func<T> value) where T : class
        {
            var clock = Stopwatch.StartNew();
            while (value() == null && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                await Task.Delay(20);
            }
            return value() ?? throw new TimeoutException("Nothing arrived in 10 s");
        }

        /// <summary>
        /// The engine's main thread, whose SynchronizationContext the program's login continues on
        /// (TaskScheduler.FromCurrentSynchronizationContext): one thread runs what is posted to it,
        /// in turn.
        /// </summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            /// <summary>
            /// An unbounded queue of callbacks. Post adds to it from any thread, and Loop runs them
            /// one at a time in the order they arrived.
            /// </summary>
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

            public static Task Run(Func<Task> body)
            {
                var context = new MainThreadContext();
                // The thread waits on a queue that is never completed, so it is a background
                // thread and cannot keep the test process alive.
                new Thread(context.Loop) { IsBackground = true }.Start();
                var done = new TaskCompletionSource<bool>();
                // The body starts on the loop thread, so its awaits capture this context and their
                // continuations are posted back to the queue.
                context.Post(async _ =>
                {
                    try
                    {
                        await body();
                        done.SetResult(true);
                    }
                    catch (Exception e)
                    {
                        // The outcome goes through the completion source because an exception
                        // escaping this async lambda would be posted back to this context and
                        // swallowed by Loop.
                        done.SetException(e);
                    }
                }, null);
                return done.Task;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                // Callback and state are wrapped in one Action, so the queue holds only
                // parameterless work.
                queue.Add(() => callback(state));
            }

            private void Loop()
            {
                // SynchronizationContext.Current is per thread, so the context is set on the loop
                // thread itself.
                SetSynchronizationContext(this);
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception)
                    {
                        // As on the engine's main thread, a failed callback does not end the loop.
                    }
                }
            }
        }

        /// <summary>
        /// A refresh service whose token endpoint no longer accepts this app's client.
        /// </summary>
        private sealed class RefusedClient : IUserRefreshService
        {
            /// <summary>
            /// Always gives a faulted task with OAuth2InvalidClientException, whatever refresh
            /// token it receives.
            /// </summary>
            public Task<OAuth2Token> Refresh(string refreshToken, CancellationToken ct)
            {
                return Task.FromException<OAuth2Token>(new OAuth2InvalidClientException("invalid_client"));
            }
        }
    }
}
