/*
 * Runs the login screen and the screens after it end to end: email login and its errors, saved
 * users, sign-up, profile completion, the segmentation questions, onboarding's trainer check, a
 * required update, web login, the reset link and the language choice. Each test restarts the app
 * at the login form with the remembered user forgotten and creates new users on the test server
 * where it needs them. Server records are checked under the data's Sync lock. ClickBeside clicks
 * buttons told apart only by a nearby label, and WaitForBrowser polls frames for the embedded
 * browser.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using ANT_Managed_Library;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Updater;
using Sydenor.Tests.Start;
using Sydenor.UI.Common;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;

namespace Sydenor.Tests.UI.Login
{
    [Collection(ServerCollection.Name)]
    public class LoginScreenTests : PlayerTest
    {
        public LoginScreenTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void EmailLoginShowsFieldErrorsAndAWrongPasswordThenReachesTheDashboard()
        {
            OpenLoginScreen();
            player.Execute("click LoginButton");
            // Empty fields show each rule's message, read from that input's error label.
            Assert.Equal("Please enter your email.", Error("NameInput"));
            Assert.Equal("Please enter your password.", Error("PasswordInput"));

            player.Execute("type NameInput anna.novak@example.com");
            player.Execute("type PasswordInput not-her-password");
            player.Execute("click LoginButton");
            // A wrong password passes the field checks and is refused by the server with one
            // message for both fields.
            WaitForScreen("Invalid email or password.");

            LogIn("anna.novak@example.com", "Anna-rides-1");
        }

        [Fact]
        public void SavedUserLogsInWithAClickAndAStaleOneReloadsTheListWithAnError()
        {
            OpenLoginScreen();
            LogIn("tomas.berg@example.com", "Tomas-rides-2");
            // After forgetting and restarting, the user shows in the saved list instead of being
            // signed in, and one click logs them in.
            ForgetRememberedUser();
            Restart();
            WaitForScreen("Tomas");
            player.Frame();
            ClickBeside("Tomas", "selectButton");
            WaitForScreen("StartButton");

            ForgetRememberedUser();
            Restart();
            WaitForScreen("Tomas");
            // Revoking user 2's tokens on the server makes the saved login stale, so the click
            // fails and the reloaded list leaves the user out.
            server.Host.Data.RevokeTokens(2);
            player.Frame();
            ClickBeside("Tomas", "selectButton");
            Assert.DoesNotContain("Tomas", WaitForScreen("This user cannot be logged in."));
        }

        [Fact]
        public void SignUpShowsItsErrorsThenWelcomesAndItsXLogsOut()
        {
            OpenLoginScreen();
            player.Execute("click SignUpButton");
            WaitForScreen("confirmPasswordInput");
            player.Frame();
            player.Execute("type emailInput not-an-email");
            player.Execute("type passwordInput secret1");
            player.Execute("type confirmPasswordInput secret2");
            player.Execute("click SignUpButton");
            Assert.Equal("Please enter a valid email.", Error("emailInput"));
            // Both messages show after one click, as every field is validated together.
            Assert.Equal("Passwords do not match.", Error("confirmPasswordInput"));

            // The existing account's email passes the field checks and is refused by the server.
            player.Execute("type emailInput anna.novak@example.com");
            player.Execute("type confirmPasswordInput secret1");
            player.Execute("click SignUpButton");
            WaitForScreen("An account with this email already exists.");

            // Only the email changes; the matching passwords typed before stay in their fields.
            player.Execute("type emailInput " + NewEmail());
            player.Execute("click SignUpButton");
            WaitForScreen("Welcome to Sydenor");
            player.Frame();
            // Closing the welcome logs out and goes back to the login form.
            player.Execute("click CloseButton");
            WaitForScreen("LoginButton");
        }

        [Fact]
        public void CompletedProfileIsSavedAndTheAccountActivated()
        {
            string email = NewEmail();
            // A user created with only an email and a password is sent on to profile completion
            // after login.
            server.Host.Data.CreateUser(email, "secret1");
            OpenLoginScreen();
            player.Execute("type NameInput " + email);
            player.Execute("type PasswordInput secret1");
            player.Execute("click LoginButton");
            WaitForScreen("ContinueButton");
            player.Frame();
            player.Execute("click ContinueButton");
            // The country is preset, and the weight field shows its unit in the screen
            // description.
            string profile = WaitForScreen("input  countryInput = \"Czechia\"");
            Assert.Contains("(Weight [kg])", profile);

            player.Execute("type userNameInput anna.novak");
            // The taken name's error appears only after the availability check answers, so it is
            // polled.
            Poll(() => Error("userNameInput") == "This username is already taken.");
            string nickname = "r" + Guid.NewGuid().ToString("N").Substring(0, 8);
            player.Execute("type userNameInput " + nickname);
            player.Execute("type weightInput 70");
            player.Execute("click continueButton");
            // No date picked yet gives the date error.
            WaitForScreen("ErrorLabel \"Please enter a valid date.\"");
            // A date ten years back fails the 15 year minimum.
            PickBirthDate(DateTime.Now.Year - 10);
            player.Execute("click continueButton");
            WaitForScreen("You must be at least 15 years old.");
            PickBirthDate(1990);
            // A free nickname shows nothing: Continue does nothing until its check, sent after a
            // pause in typing, has answered, so it is pressed again as a person would.
            Poll(() =>
            {
                if (player.DescribeScreen().Contains("QUESTION 1/3"))
                {
                    return true;
                }
                player.Execute("click continueButton");
                return false;
            });

            // The server's record shows the saved profile; its fields are read under the lock.
            JsonObject user = server.Host.Data.FindUserByEmail(email);
            lock (server.Host.Data.Sync)
            {
                Assert.Equal(nickname, (string)user["username"]);
                // The weight is compared to one decimal place.
                Assert.Equal(70.0, (double)user["weight"], 1);
                Assert.True((bool)user["accountSet"]);
            }
        }

        [Fact]
        public void SegmentationAnsweredAndSkippedLeadsToTheTrainerCheckWhoseScanWaitsForTheStick()
        {
            JsonObject user = OpenLoginScreenForNewActivatedUser(out string email);
            // With no stick, the scan button stays disabled; the finally puts the stick back even
            // if a wait fails, so later tests have it.
            AntStandIn.StickPresent = false;
            try
            {
                player.Execute("type NameInput " + email);
                player.Execute("type PasswordInput secret1");
                player.Execute("click LoginButton");
                WaitForScreen("QUESTION 1/3");
                player.Wait(1f);
                // Cycling is answered through the button beside its label, and the other two
                // questions are skipped.
                ClickBeside("Cycling", "AnswerButtonDesktop");
                player.Wait(1f);
                player.Execute("click skipButton");
                player.Wait(1f);
                player.Execute("click skipButton");
                WaitForScreen("button StartScanButton \"Start scan\" (disabled)");
            }
            finally
            {
                AntStandIn.StickPresent = true;
            }
            // The newline right after the closing quote shows that no "(disabled)" follows once
            // the stick is back.
            WaitForScreen("button StartScanButton \"Start scan\"" + Environment.NewLine);

            player.Execute("click StartScanButton");
            WaitForScreen("Connecting your devices");
            lock (server.Host.Data.Sync)
            {
                // The answered questions saved segmentation on the user's server record.
                Assert.True((bool)user["segmentationDone"]);
            }
        }

        [Fact]
        public void ClosingTheOnboardingsTrainerCheckShowsTheDashboardWhoseRefreshDoesNotFail()
        {
            OpenLoginScreenForNewActivatedUser(out string email);
            player.Execute("type NameInput " + email);
            player.Execute("type PasswordInput secret1");
            player.Execute("click LoginButton");
            WaitForScreen("QUESTION 1/3");
            for (int question = 0; question < 3; question++)
            {
                player.Wait(1f);
                player.Execute("click skipButton");
            }
            WaitForScreen("StartScanButton");
            // The engine's console (standard error) gets what the program logs.
            var console = new StringWriter();
            TextWriter standardError = Console.Error;
            // Standard error is captured only around the close and the dashboard's first second,
            // and the finally restores it even if a wait fails.
            Console.SetError(console);
            try
            {
                player.Execute("click CloseButton");
                WaitForScreen("routeNameLabel");
                player.Wait(1f);
            }
            finally
            {
                Console.SetError(standardError);
            }
            // Nothing about a failed refresh was logged while the dashboard came up.
            Assert.DoesNotContain("refresh has failed", console.ToString());
        }

        [Fact]
        public async Task RequiredUpdateShowsItsDialogOnTheLoginScreenAndBlocksLogin()
        {
            // Raising both the minimal and the latest version for windows makes the update
            // required, and the check runs at once so the restart sees it.
            var windows = server.Host.Data.AppVersions["windows"].AsObject();
            SetVersions(windows, "2.0.0");
            try
            {
                await Service<AppVersionManager>().CheckForUpdateAsync(default);
                ForgetRememberedUser();
                Restart();
                WaitForScreen("Update required");
                player.Execute("type NameInput anna.novak@example.com");
                player.Execute("type PasswordInput Anna-rides-1");
                player.Execute("click LoginButton");
                // Login is given a second, and the start button never showing means it was
                // blocked.
                player.Wait(1f);
                Assert.DoesNotContain("StartButton", player.DescribeScreen());
            }
            finally
            {
                // The versions and the manager's state are put back even when the test fails.
                SetVersions(windows, "1.0.0");
                await Service<AppVersionManager>().CheckForUpdateAsync(default);
            }
        }

        [Fact]
        public void FacebookWebLoginCancelsWithXAndLogsInWithTheRedirectedToken()
        {
            OpenLoginScreen();
            player.Execute("click FacebookButton");
            WaitForBrowser("https://www.facebook.com/dialog/oauth?client_id=");
            player.Execute("click closeButton");
            // The close button leaves the browser, and the login form shows without any close
            // button.
            Assert.DoesNotContain("closeButton", WaitForScreen("LoginButton"));

            player.Execute("click FacebookButton");
            // Pointing the browser at the redirect address with the token in its fragment
            // completes the login.
            WaitForBrowser("https://www.facebook.com/dialog/oauth?client_id=").Url =
                "https://login.example/oauthrequest/facebook#access_token=stand-in-facebook-token-2";
            WaitForScreen("StartButton");
        }

        [Fact]
        public void ForgottenPasswordOpensTheResetPageAndTheLanguageDropdownSavesTheLanguage()
        {
            OpenLoginScreen();
            player.Execute("click Forgot password?");
            // The reset page's address is checked only by how it ends.
            Assert.EndsWith("/com/password-reset", Application.LastOpenedUrl);

            try
            {
                player.Execute("click LanguageDropdown");
                player.Execute("click Deutsch");
                Assert.Contains("LanguageDropdown \"Deutsch\"", WaitForScreen("LoginButton"));
                // The choice is kept in the app settings, read back through Load.
                Assert.Equal("de", Service<AppSettingsManager>().Load().Lang);
            }
            finally
            {
                // English is restored both in the saved settings and in the live texts, whatever
                // the assertions did.
                Service<AppSettingsManager>().Save(settings => settings.Lang = "en");
                Sydenor.I18n.Instance.SetLang("en");
            }
        }

        private void OpenLoginScreen()
        {
            ForgetRememberedUser();
            Restart();
            WaitForScreen("LoginButton");
            player.Frame();
        }

        // A new user whose account is set up, that is, who has a profile but no segmentation yet.
        private JsonObject OpenLoginScreenForNewActivatedUser(out string email)
        {
            email = NewEmail();
            JsonObject user = server.Host.Data.CreateUser(email, "secret1");
            lock (server.Host.Data.Sync)
            {
                user["accountSet"] = true;
            }
            OpenLoginScreen();
            return user;
        }

        private static string NewEmail()
        {
            // Eight hex characters of a new GUID keep every address unique.
            return "rider" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        }

        private string Error(string input)
        {
            // Single finds the input by its object name and throws if none or several match; the
            // result is the text of that input's error label.
            return player.Canvas.GetComponentsInChildren<UIErrorHighlightedInputField>().Single(f => f.name == input).ErrorLabel.Text;
        }

        /// <summary>
        /// Clicks the element of that name next to (or holding) the shown text, as buttons without
        /// texts of their own are told apart by the label beside them; on the main thread's context,
        /// as the Player's click.
        /// </summary>
        private void ClickBeside(string text, string name)
        {
            // Takes the first label with exactly that text and searches all of its parent's
            // descendants, so the target can be a sibling or the label itself.
            TMP_Text label = player.Canvas.GetComponentsInChildren<TMP_Text>().First(t => t.text == text);
            GameObject target = label.transform.parent.GetComponentsInChildren<Transform>().First(t => t.name == name).gameObject;
            // The click runs with the frame runner's context set, like the player's own clicks, so
            // any code it starts continues there; the outer context is put back afterwards and a
            // frame runs so the click takes effect.
            SynchronizationContext outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(FrameRunner.Context);
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            SynchronizationContext.SetSynchronizationContext(outer);
            player.Frame();
        }

        private void PickBirthDate(int year)
        {
            player.Execute("click DayDropdown");
            // Picks the 14th of May of the given year.
            player.Execute("click 14");
            player.Execute("click MonthDropdown");
            player.Execute("click May");
            player.Execute("click YearDropdown");
            player.Execute("click " + year);
        }

        private Browser WaitForBrowser(string urlStart)
        {
            // Polls up to 600 frames, then fails with the address it waited for.
            for (int frame = 0; frame < 600; frame++)
            {
                Browser browser = player.Canvas.GetComponentInChildren<Browser>();
                if (browser != null && browser.Url.StartsWith(urlStart))
                {
                    return browser;
                }
                player.Frame();
            }
            throw new Xunit.Sdk.XunitException("no browser at " + urlStart);
        }

        private static void SetVersions(JsonObject versions, string version)
        {
            versions["minimal_version"] = version;
            versions["latest_version"] = version;
        }
    }
}
