/*
 * Starts the whole player and checks which first screen a user sees. A user nobody remembers gets
 * the login screen, and after a remembered login and a restart the dashboard shows instead. Once
 * the server revokes a user's tokens, the login screen comes back with a logout message.
 */
using Sydenor.Backend.User;
using Xunit;

namespace Sydenor.Tests.Start
{
    [Collection(ServerCollection.Name)]
    public class StartTests : PlayerTest
    {
        public StartTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void NewUserGetsTheLoginScreenAndARememberedOneTheDashboard()
        {
            ForgetRememberedUser();
            string login = WaitForScreen("LoginButton");
            Assert.Contains("input  NameInput", login);
            Assert.Contains("input  PasswordInput", login);
            // Read before logging in, so the poll can tell when the remember token has changed.
            string remembered = Service<UserDao>().LoadSettings(1)?.RememberMe;
            LogIn("anna.novak@example.com", "Anna-rides-1");
            // The token that remembers her comes after the dashboard; a person takes longer to quit.
            Poll(() => Service<UserDao>().LoadSettings(1)?.RememberMe != remembered);

            Restart();

            Assert.DoesNotContain("LoginButton", WaitForScreen("StartButton"));
        }

        [Fact]
        public void RevokedTokenGoesBackToTheLoginScreenWithItsMessage()
        {
            ForgetRememberedUser();
            LogIn("tomas.berg@example.com", "Tomas-rides-2");
            server.Host.Data.RevokeTokens(2);

            // After the revocation, opening Events is expected to lead back to the login screen.
            player.Execute("click Events");

            string screen = WaitForScreen("You have been logged out. Please log in again.");
            Assert.Contains("button LoginButton", screen);
        }
    }
}
