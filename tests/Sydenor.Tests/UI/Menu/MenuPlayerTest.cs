using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using Sydenor.Tests.Start;
using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    /// <summary>
    /// A Player test that starts on the dashboard of a rider signed in anew and opens the
    /// dashboard menu's entries.
    /// </summary>
    public abstract class MenuPlayerTest : PlayerTest
    {
        protected MenuPlayerTest(ServerFixture server)
            : base(server)
        {
        }

        /// <summary>
        /// A new rider whose account is set up, so that signing in ends on the dashboard.
        /// </summary>
        protected JsonObject NewRider(params string[] roles)
        {
            JsonObject user = server.Host.Data.CreateUser("menu-" + Guid.NewGuid().ToString("N") + "@example.com", "Menu-rides-1");
            lock (server.Host.Data.Sync)
            {
                foreach (string field in new[] { "emailValidated", "active", "accountSet", "segmentationDone", "tutorialCompleted", "rideTutorialCompleted" })
                {
                    user[field] = true;
                }
                user["username"] = "rider" + user["id"];
                user["firstName"] = "Rider";
                user["lastName"] = "Menu";
                user["birthDate"] = "1990-01-01";
                user["sex"] = "male";
                user["countryId"] = "cz";
                user["roles"] = new JsonArray(roles.Select(r => (JsonNode)r).ToArray());
            }
            return user;
        }

        protected void SignIn(JsonObject user)
        {
            ForgetRememberedUser();
            Restart();
            LogIn((string)user["email"], "Menu-rides-1");
        }

        /// <summary>
        /// Opens the menu entry and waits for a text of its screen.
        /// </summary>
        protected string OpenMenu(string entry, string shows)
        {
            Click("menuButton");
            Click(entry);
            return WaitForScreen(shows);
        }

        /// <summary>
        /// Opens the dropdown and picks its entry.
        /// </summary>
        protected void Choose(string dropdown, string entry)
        {
            Click(dropdown);
            Assert.Equal("", player.Execute("click " + entry));
            WaitForScreen("button " + dropdown + " \"" + entry + "\"");
        }

        /// <summary>
        /// Runs frames until the condition holds, for at most a minute of real time.
        /// </summary>
        protected void Until(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed < TimeSpan.FromMinutes(1))
            {
                player.Frame();
                System.Threading.Thread.Sleep(5);
            }
            Assert.True(condition(), what + " did not happen:\n" + player.DescribeScreen());
        }
    }
}
