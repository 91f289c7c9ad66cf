/*
 * Runs the app end to end against the test server through the player's text commands, opening the
 * dashboard either as a fixed account or as a new rider. Tests click by element name or text, wait
 * for text in the screen description, and read results back from the app's services or from the
 * server's data. User records on the server are touched only under its Sync lock. The tests cover
 * the home card and sport toggle, event lists, deep links, route choice, challenges, video
 * download, ride mode quick settings, the free group ride and the tutorial.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using PeldaRia.UI;
using Sydenor.Backend.Event;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Tests.Start;
using Sydenor.Tests.UI.Menu;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.RideModeSelection;
using Sydenor.UI.Dashboard.User;
using Xunit;

namespace Sydenor.Tests.UI.Dashboard
{
    [Collection(ServerCollection.Name)]
    public class DashboardTests : MenuPlayerTest
    {
        public DashboardTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void HomeShowsUserAndUpgradeAndSportToggleSwitchesRoutes()
        {
            OpenDashboard();
            WaitForScreen("button SubscriptionButton \"Upgrade\"");
            // The user view's labels are joined in order; the leading bar comes from a first label
            // with no text, followed by the name and the level text.
            Assert.Equal("|anna.novak|3 Rookie", string.Join("|", player.Canvas.GetComponentInChildren<UserView>().GetComponentsInChildren<UILabel>().Select(l => l.Text)));

            player.Execute("click Running");
            // The running profile's current values view has no detail button, and the chosen
            // profile is saved in the user's settings.
            Assert.DoesNotContain("DetailButton", WaitForScreen("CurrentValuesViewRunning"));
            Assert.Equal(SportProfile.Running, Service<IUserManager>().GetSettings().SelectedSportProfile);
            player.Execute("click Cycling");
            WaitForScreen("CurrentValuesViewCycling");
            // Switching back changes the route manager's active profile too, not only the saved
            // settings.
            Assert.Equal(SportProfile.Cycling, Service<RouteManager>().ActiveSportProfile);
        }

        [Fact]
        public void EventsAreListedByStatusFilteredAndAPasswordRaceAsksForItsPasswordAndShowsItsStartList()
        {
            OpenDashboard();
            player.Execute("click Events");
            WaitForScreen("nameLabel \"Morning Race\"");
            player.Execute("click Morning Race");
            // Each event is listed only under its own status, so a race shown in one list is
            // absent from the others.
            Assert.DoesNotContain("Morning Race", Rows(EventsListFilter.Current));
            Assert.DoesNotContain("Open Social Ride", Rows(EventsListFilter.Upcoming));

            // ActionButton joins; for a password race it first asks for the password, and a wrong
            // one shows an error and lets the user try again.
            player.Execute("click ActionButton");
            WaitForScreen("Enter race password");
            player.Execute("type PasswordInput wrong");
            player.Execute("click MainButton");
            WaitForScreen("Wrong password");
            player.Execute("click ActionButton");
            WaitForScreen("Enter race password");
            player.Execute("type PasswordInput tempo");
            player.Execute("click MainButton");
            WaitForScreen("raceRidersLabel \"1 rider\"");
            // After joining, the race counts the user as its one rider; the My list picks it up
            // later, so it is polled.
            Until(() => Rows(EventsListFilter.My) == "Morning Race 1 rider", "the race in the user's list with its rider");
            player.Execute("click StartListButton");
            Assert.DoesNotContain("ageLabel \"-\"", WaitForScreen("ftpLabel \"210\""));
            player.Execute("click CloseButton");
            // The same ActionButton now leaves the race, and the count drops back to zero riders.
            player.Execute("click ActionButton");
            WaitForScreen("raceRidersLabel \"0 riders\"");

            // The search filters by name, so the race drops out while the group ride stays.
            player.Execute("type SearchInput group");
            player.Execute("click SearchButton");
            Assert.DoesNotContain("nameLabel \"Morning Race\"", WaitForScreen("nameLabel \"Evening Group Ride\""));
        }

        [Fact]
        public void DeepLinksSetTheCategoryAndStartARoute()
        {
            OpenDashboard();
            // Links go to the processor directly, as the system would hand them to the app;
            // category 2 lists six routes in the test data.
            Service<DeepLinkProcessor>().ProcessDeepLink(new Uri("com.sydenor://set-route-category?category-id=2"));
            WaitForScreen("6 RESULTS");
            player.Execute("click CloseButton");
            // Route 12 opens the ride mode choice for that route.
            Service<DeepLinkProcessor>().ProcessDeepLink(new Uri("com.sydenor://start-route?route-id=12"));
            WaitForScreen("timeTrialView");
            player.Execute("click CloseButton");
        }

        [Fact]
        public void ChangeRouteListsRoutesByCategoryAndSearchAndPutsTheChosenOneOnTheCard()
        {
            SignIn(NewRider());
            Click("SelectRouteButton");
            // tab1 shows the category's six routes, and typing narrows them to the one matching
            // route.
            Click("tab1");
            WaitForScreen("6 RESULTS");
            player.Execute("type SearchInput Mountain");
            WaitForScreen("1 RESULTS");
            // Choosing the card puts its route on the dashboard card.
            Click("RouteCard");
            WaitForScreen("routeNameLabel \"Mountain Pass\"");
        }

        [Fact]
        public void ARecommendedRouteIsListedAndChoosingItSelectsIt()
        {
            SignIn(NewRider());
            // Clicking the recommended route selects it, and its id 12 is saved for cycling.
            Click("routeView");
            WaitForScreen("noVideoLabel");
            Assert.Equal(12, Service<IUserManager>().GetSettings().GetSelectedRouteId(SportProfile.Cycling));
        }

        [Fact]
        public void AChallengeIsJoinedAndItsDetailOpensAndATrialChallengeTaskStartsItsRide()
        {
            JsonObject rider = NewRider();
            SignIn(rider);
            Click("JoinButton");
            WaitForScreen("You are registered");
            Click("DetailButton");
            Click("closeButton");

            // The trial is set on the server and is seen only after signing in again, which turns
            // the challenge task into one that starts a ride.
            server.Host.Data.SetTrial((int)rider["id"], "TRIAL", TimeSpan.FromDays(7));
            SignIn(rider);
            Click("Start ride");
            // Starting the task's ride goes to the device search.
            WaitForScreen("Searching for devices");
        }

        [Fact]
        public void ARouteVideoDownloadShowsItsSizeAndProgressAndIsPausedAndResumed()
        {
            SignIn(NewRider());
            WaitForScreen("DownloadButton");
            // The click is part of the condition, so DownloadButton is sent only while the quality
            // buttons are not yet shown.
            Until(() => player.DescribeScreen().Contains("VideoQualityButton0") || player.Execute("click DownloadButton") == null, "the video quality screen");
            Click("VideoQualityButton0");
            // The chosen quality's total of 64 KB appears in the size label.
            WaitForScreen(" / 64 KB\"");
            Click("DownloadButton");
            // Waits until some bytes are counted so the pause comes after the download has
            // started.
            Poll(() => Regex.IsMatch(player.DescribeScreen(), "sizeLabel \"Size: [1-9]"));
            Click("PauseButton");
            // While paused, the size label keeps the partial size against the 64 KB total.
            Assert.Matches("sizeLabel \"Size: [1-9][\\d.]* K?B / 64 KB\"", WaitForScreen("statusLabel \"Paused\""));
            Click("CloseButton");
            // Clicking the paused entry resumes the download and runs it to the end.
            Click("Paused");
            WaitForScreen("Downloaded");
        }

        [Fact]
        public void StartOpensRideModesWhoseQuickSettingsAreSavedAndTheUnpaidRideStopsAtTheGate()
        {
            JsonObject rider = NewRider();
            SignIn(rider);
            StartOnTheCardRoute();
            // One MinusButton click reads 90 %, and the time trial mode shows as disabled.
            Click("MinusButton");
            Assert.Contains("timeTrialView \"\" (disabled)", WaitForScreen("realityLevelValueLabel \"90 %\""));
            // The ghost riders' PlusButton listeners are invoked directly on its component instead
            // of by a click sent by name.
            player.Canvas.GetComponentInChildren<GhostRidersQuickSettingsView>().PlusButton.OnClick.Invoke();
            WaitForScreen("ghostRidersValueLabel \"4\"");
            // Both quick settings are saved in the user's settings, 90 % as 0.9.
            Assert.Equal(0.9f, Service<IUserManager>().GetSettings().RealityLevel);
            Assert.Equal(4, Service<IUserManager>().GetSettings().GhostRiderCount);
            Click("EditButton");
            Click("CloseButton");
            Click("trainingView");
            // Training mode stops this new rider at the expired trial message.
            WaitForScreen("Your trial has expired");
        }

        [Fact]
        public void TheUnpaidRiderRidesTheFreeGroupRideFromTheDashboard()
        {
            SignIn(NewRider());
            // Sends trainer readings so that the group ride can move the rider forward.
            player.Execute("trainer 200 90 140");
            WaitForScreen("eventNameLabel \"Morning Race\"");
            Click("groupRidesButton");
            WaitForScreen("eventNameLabel \"Open Social Ride\"");
            Click("Join now");
            WaitForScreen("routeNameLabel \"Hill Climb\"");
            // A distance starting with 1 shows that the ride has moved.
            WaitForScreen("gainedDistanceLabel \"1");
        }

        [Fact]
        public void TheTutorialTourGoesThroughItsStepsAndIsSavedWhenSkipped()
        {
            JsonObject rider = NewRider();
            // Writes to the server's user record hold its Sync lock, as every access to it in
            // these tests does.
            lock (server.Host.Data.Sync)
            {
                rider["tutorialCompleted"] = false;
            }
            // The expected title is read from the same texts the app uses, so the check holds
            // whatever the wording.
            string first = I18n.Dashboard.Get("tutorialUserProfileTitle");
            SignIn(rider);
            WaitForScreen(first);
            // Keeps pressing Next until the first step's title is gone.
            Until(() => !player.DescribeScreen().Contains(first) || player.Execute("click NextButton") == null, "the next step");
            WaitForScreen(I18n.Dashboard.Get("tutorialRoutesTitle"));
            Click("SkipButton");
            // Skipping saves the completion on the server, which is polled under the same lock.
            Until(() => { lock (server.Host.Data.Sync) { return (bool)rider["tutorialCompleted"]; } }, "the saved completion");
        }

        // The card's route is set a frame after the dashboard shows (in its controller's Start, which the engine runs
        // before that frame's input); Start clicked earlier would start route 0.
        private void StartOnTheCardRoute()
        {
            WaitForScreen("routeNameLabel");
            Click("StartButton");
        }

        // The rows of an event list, each with its name and rider count.
        private string Rows(EventsListFilter filter)
        {
            // Single throws unless exactly one list has the filter; each row joins its labels,
            // keeping only the text after the last " | " separator.
            return string.Join(",", player.Canvas.GetComponentsInChildren<OnlineRacesListView>().Single(list => list.Filter == filter)
                .GetComponentsInChildren<OnlineRaceListViewItem>().Select(row => string.Join(" ", row.GetComponentsInChildren<UILabel>().Select(l => l.Text.Split(" | ").Last()))));
        }

        private void OpenDashboard()
        {
            // Forgets the remembered user first, so LogIn starts from the login form.
            ForgetRememberedUser();
            LogIn("anna.novak@example.com", "Anna-rides-1");
            // Cycling is selected so that every test starts from the same sport profile.
            player.Execute("click Cycling");
            WaitForScreen("CurrentValuesViewCycling");
        }
    }
}
