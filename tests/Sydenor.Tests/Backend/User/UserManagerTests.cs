/*
 * Runs the user manager against the test server, with a fresh backend and a newly signed-up
 * account in each test. The tests change the profile locally and on the server, then watch how the
 * two copies meet. Server data is written under its Sync lock, and Stored reads it back under the
 * same lock. Sync to the server runs in the background, so the first test polls with Until instead
 * of asserting at once. The second test covers the limited access of an unpaid account and how a
 * subscription set on the server lifts it after a refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Login;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.Server;
using Xunit;

namespace Sydenor.Tests.Backend.User
{
    [Collection(ServerCollection.Name)]
    public class UserManagerTests
    {
        private readonly ServerFixture server;

        public UserManagerTests(ServerFixture server)
        {
            this.server = server;
            // xUnit builds a new instance for every test, so each test points the backend at the
            // fixture's server again.
            server.UseServerIni();
        }

        [Fact]
        public async Task ALocalProfileEditIsSentToTheServerAndMergedWithItsNewerFields()
        {
            SimpleContainer container = TestBackend.Start();
            int id = (await container.GetInstance<ILoginManager>().SignUpAsync(NewEmail(), "Secret-6", false)).Data.Id;
            var users = container.GetInstance<IUserManager>();
            lock (server.Host.Data.Sync)
            {
                // The server gets a field the local copy lacks, so the later merge can be seen in
                // FirstName.
                server.Host.Data.FindUser(id)["firstName"] = "Ida";
            }

            users.Save((UserData u) => u.Weight = 80);
            // The function returns false, so the 400 is expected not to be kept: the server later
            // still holds 200.
            users.SaveIf((UserData u) =>
            {
                u.Ftp = 400;
                return false;
            });
            Assert.Equal(80, users.GetUser().Weight);
            // The edit is in memory and in local storage at once, before any server round trip.
            Assert.Equal(80, container.GetInstance<UserDao>().Load(id).Weight);
            // The server's copy is older: its fields come in with the local edits kept, and the
            // merged profile goes back to it.
            await Until(() => Stored(id, "weight") == "80" && users.GetUser().FirstName == "Ida" ? "merged" : null);
            Assert.Equal("200", Stored(id, "ftp"));
            Assert.Equal(200, await users.GetEstimatedUserFtp());
            // A name built from the new account's id is expected to be free, and an existing
            // account's name taken.
            Assert.True(await new ApiOperationUsernameAvailability("rider" + id).SendAsync(true));
            Assert.False(await new ApiOperationUsernameAvailability("Anna.Novak").SendAsync(true));

            // The server's newer change comes in on a refresh.
            lock (server.Host.Data.Sync)
            {
                UserProfile.Apply(server.Host.Data.FindUser(id), new Dictionary<string, string> { ["weight"] = "81" });
            }
            Assert.Equal(81, (await users.RefreshUser()).Weight);
        }

        [Fact]
        public async Task AnUnpaidUserHasLimitedAccessAndNoStoreOnThisPlayerUntilASubscriptionIsSet()
        {
            SimpleContainer container = TestBackend.Start();
            int id = (await container.GetInstance<ILoginManager>().SignUpAsync(NewEmail(), "Secret-7", false)).Data.Id;
            var users = container.GetInstance<IUserManager>();

            Assert.True(users.GetUser().IsLimited);
            LimitedAccessType limited = UserSubscriptionHelper.GetLimitedAccessType(users.GetUser().Subscription);
            Assert.Equal(LimitedAccessType.TrialExpired, limited);
            Assert.Equal("Your subscription has expired. Subscribe to continue.", UserSubscriptionHelper.GetLimitedAccessMessage(limited));
            // The store is there on iOS, tvOS and Android only; this player is a Windows one.
            Assert.Null(container.GetInstance<IapSubscriptionManager>());

            // The subscription set on the server shows up only after RefreshUser fetches the
            // profile again.
            server.Host.Data.SetSubscription(id, "STANDARD", TimeSpan.FromDays(30));
            UserData paid = await users.RefreshUser();
            Assert.False(paid.IsLimited);
            Assert.Equal(LimitedAccessType.None, UserSubscriptionHelper.GetLimitedAccessType(paid.Subscription));
        }

        /// <summary>
        /// Returns the server's value for a field as text, so a stored weight of 80 compares as
        /// "80"; an absent field gives null through the ?. call.
        /// </summary>
        private string Stored(int id, string field)
        {
            lock (server.Host.Data.Sync)
            {
                return server.Host.Data.FindUser(id)[field]?.ToString();
            }
        }

        private static string NewEmail()
        {
            // The "N" format gives 32 hex digits without dashes, so every run signs up with an
            // address that was never used.
            return "rider-" + Guid.NewGuid().ToString("N") + "@example.com";
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 s and returns the first non-null value. It asks once more
        /// after the loop, so a value that arrives right at the deadline still counts; otherwise it
        /// throws TimeoutException.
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
    }
}
