/*
 * Signs in a new rider, opens the About screen from the menu and checks its version and support
 * text. It then presses each of the screen's buttons, checking the update reply and the address
 * each link leaves in Application.LastOpenedUrl.
 */
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    [Collection(ServerCollection.Name)]
    public class AboutTests : MenuPlayerTest
    {
        public AboutTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void AboutShowsVersionAndCustomerCareChecksForUpdateAndOpensItsLinks()
        {
            SignIn(NewRider());
            string about = OpenMenu("aboutButtonView", "Customer care");
            Assert.Contains("\"Version 1.0.0.1\"", about);
            Assert.Contains("Phone: +420 600 000 002", about);

            Click("Check for update");
            WaitForScreen("Your application is up to date.");
            Click("More information");
            Assert.Equal("https://short-links.example/home", Application.LastOpenedUrl);
            Click("This application uses third-party software.");
            Assert.Equal("https://short-links.example/kb-third-party", Application.LastOpenedUrl);
            Click("deactivateAccountButton");
            // The deactivation address carries a sign-in token, so only its start on the test
            // server and its encoded redirect are checked, and the condition is waited for with
            // Until.
            Until(() => Application.LastOpenedUrl.StartsWith(server.Host.BaseUrl + "com/auth/app-login?token=")
                && Application.LastOpenedUrl.EndsWith("redirect=%2Faccount%2Fdeactivate"), "the deactivation link");
        }
    }
}
