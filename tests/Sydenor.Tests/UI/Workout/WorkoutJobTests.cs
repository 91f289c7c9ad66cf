/*
 * UI tests of screens reached from the player: workout search, favourites and detail, the FTP
 * test, profile weight, career, achievements, the avatar setup and the workouts' top bar. Each
 * test logs in through LogInAs and drives the screen by clicking named controls and waiting for
 * text in the screen description. OpenWorkout searches the workout list and selects the single
 * result. Slide and Find reach into the canvas hierarchy directly for the colour slider, which
 * clicks cannot set.
 */
using System;
using System.Diagnostics;
using System.Text.Json.Nodes;
using System.Threading;
using ANT_Managed_Library;
using PeldaRia.UI;
using Sydenor.Backend.Career;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Workout;
using Sydenor.Tests.Start;
using Sydenor.UI.Common;
using Sydenor.Utils;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI.Workout
{
    /// <summary>
    /// Jobs run from the Player: workouts, profile, career, achievements and the
    /// workouts' top bar.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class WorkoutJobTests : PlayerTest
    {
        public WorkoutJobTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void WorkoutIsSearchedFavouritedOpenedStartedToTheGateAndGetsAnotherRoute()
        {
            LogInAs("anna.novak@example.com", "Anna-rides-1");
            AntStandIn.Trainer.Power = 200;
            // Opens the only workout matching the search and selects its card.
            OpenWorkout("Easy");
            // The favourites tab, opened before, follows each add and remove at once.
            Click("tab3");
            // The favourites tab starts empty, and one add shows it at once.
            WaitForScreen("0 RESULTS");
            Click("favouriteButton");
            WaitForScreen("1 RESULTS");
            // The selected workout's card pushes the list down: the wheel brings its rows into view.
            Click("tab1");
            // Waits until category 2 is loaded and current, then half a second so the list is
            // built, before proving the card is off screen.
            Poll(() => Service<WorkoutManager>().GetCategoryItems(2, out bool expired).Count > 0 && !expired);
            player.Wait(0.5f);
            Assert.DoesNotContain("WorkoutCardSmall", player.DescribeScreen());
            // An empty reply means the scroll command succeeded.
            Assert.Equal("", player.Execute("scroll workoutListView -300"));
            Click("WorkoutCardSmall");
            WaitForScreen("titleLabel \"Sweet Spot 2x10\"");
            // A search's results stay while the favourites change, until its text is cleared.
            Click("tab3");
            player.Execute("type SearchInput Sweet");
            // 0 and then 1 result shows the search text being applied to the favourites.
            WaitForScreen("0 RESULTS");
            WaitForScreen("1 RESULTS");
            Click("favouriteButton");
            WaitForScreen("favouriteButton \"Remove\"");
            // The server side now holds two favourites, yet the search still shows one result.
            Poll(() => Service<WorkoutManager>().GetCategoryItems(4, out bool expired).Count == 2 && !expired);
            player.Wait(0.5f);
            Assert.Contains("resultsLabel \"1 RESULTS\"", player.DescribeScreen());
            player.Execute("type SearchInput");
            // Clearing the text shows both favourites.
            WaitForScreen("2 RESULTS");
            Click("favouriteButton");
            WaitForScreen("1 RESULTS");
            Click("CloseButton");
            // The earlier favourite is removed again, so the user's favourites end as they began.
            OpenWorkout("Easy");
            WaitForScreen("favouriteButton \"Remove\"");
            Click("favouriteButton");
            WaitForScreen("favouriteButton \"Add to favourites\"");
            Click("selectedWorkoutCard");
            // The detail's effort history shows an IF value of 0.64.
            Assert.Contains("ifValueLabel \"0.64\"", WaitForScreen("EFFORT HISTORY"));

            Click("startWorkoutButton");
            // This user is not subscribed, so starting leads to the upgrade prompt instead of a
            // ride.
            Assert.Contains("Subscribe to ride without limits.", WaitForScreen("Upgrade"));
            Click("closeButton");
            Click("changeRouteButton");
            WaitForScreen("tab1");
            Click("tab1");
            player.Execute("type SearchInput Vineyard");
            WaitForScreen("1 RESULTS");
            Click("RouteCard");
            Assert.Contains("routeNameLabel \"Vineyard Tour\"", WaitForScreen("Selected route"));
        }

        [Fact]
        public void FtpTestDetailStartsFromTheUsersFtpRefusesOneOutOfRangeAndStartsToTheGate()
        {
            LogInAs("anna.novak@example.com", "Anna-rides-1");
            AntStandIn.Trainer.Power = 200;
            Click("Cycling");
            Click("WorkoutButton");
            Click("tab2");
            // The list shows the duration of the test that the program builds, as the detail does.
            Assert.Contains("durationValueLabel \"00:46:00\"", WaitForScreen("titleLabel \"FTP Test\""));
            Click("WorkoutCardSmall");
            Click("selectedWorkoutCard");
            int ftp = Service<IUserManager>().GetUser().Ftp;
            // The target field is prefilled with the user's current FTP.
            Assert.Contains("input  targetFtpInputField = \"" + ftp + "\"", WaitForScreen("Target FTP"));
            // The test recommends no route: the default route is shown from the route list.
            WaitForScreen("routeNameLabel \"River Loop\"");

            player.Execute("type targetFtpInputField 20");
            player.Execute("key Return");
            // 20 is below the accepted range of 50 to 500, so it is refused.
            WaitForScreen("FTP must be between 50 and 500.");
            player.Execute("type targetFtpInputField 200");
            player.Execute("key Return");
            // 200 is accepted, and neither the duration nor the route changes.
            Assert.Contains("content \"00:46:00\"", player.DescribeScreen());
            Assert.Contains("routeNameLabel \"River Loop\"", player.DescribeScreen());
            Click("startWorkoutButton");
            WaitForScreen("Subscribe to ride without limits.");
        }

        [Fact]
        public void WeightEditedInTheProfileIsSavedAndSent()
        {
            LogInAs("tomas.berg@example.com", "Tomas-rides-2");
            // One more than the stored weight, so the saved value is sure to differ from the old
            // one.
            double weight = server.Host.Data.FindUser(2)["weight"].GetValue<double>() + 1;
            // The profile selects its Back button again whenever the challenges or the career it
            // asked for arrive, which ends an edit: they are all in, and handed to the screen on
            // the next frame, first.
            WaitForScreen("Ride 10 km");
            Click("UserView");
            WaitForScreen("PERSONAL DATA");
            var career = Service<CareerManager>();
            // All three career caches must be current, and one frame must pass, before the edit
            // starts; otherwise a late arrival ends it.
            Poll(() => !career.CareerInfoCacheSync.IsExpired() && !career.CareerLevelsCacheSync.IsExpired() && !career.CareerAchievementsCacheSync.IsExpired());
            player.Frame();
            Click("WeightItem");
            player.Execute("type WeightItem " + weight);
            player.Execute("key Return");

            // Saved on the server first, then also on the local user.
            Poll(() => server.Host.Data.FindUser(2)["weight"].GetValue<double>() == weight);
            Assert.Equal(weight, Service<IUserManager>().GetUser().Weight);
        }

        [Fact]
        public void CareerDetailShowsLevelDistributionTimelineAndCoins()
        {
            LogInAs("anna.novak@example.com", "Anna-rides-1");
            Click("UserView");
            WaitForScreen("DetailsButton");
            Click("DetailsButton");

            string career = WaitForScreen("comparisonLabel");
            Assert.Contains("careerInfoLabel \"Level reached on 03/01/2024\"", career);
            Assert.Contains("text   coinsLabel", career);
            Assert.Contains("mainLevelRow1", career);
        }

        [Fact]
        public void AchievementOfTheListOpensItsDetail()
        {
            LogInAs("anna.novak@example.com", "Anna-rides-1");
            Click("UserView");
            WaitForScreen("ShowAllButton");
            Click("ShowAllButton");
            // Anna has two lifetime achievements: both cards show; the click takes the topmost.
            string list = WaitForScreen("achievementView");
            // The number of pieces from the split, minus one, is the number of achievement
            // buttons: 2.
            Assert.Equal(2, list.Split("button achievementView").Length - 1);
            Click("achievementView");

            string detail = WaitForScreen("Achievement completed");
            Assert.Contains("nameLabel \"100 km\"", detail);
            Assert.Contains("pointsLabel \"+100\"", detail);
        }

        [Fact]
        public void TopBarGoesBackByBreadcrumbToDevicesAndToTheProfile()
        {
            LogInAs("anna.novak@example.com", "Anna-rides-1");
            OpenWorkout("Easy");
            Click("selectedWorkoutCard");
            WaitForScreen("UILabel \"DETAIL\"");
            Click("WORKOUTS");
            WaitForScreen("SEARCH WORKOUT");

            Click("devicesFakeButton");
            WaitForScreen("Cycling devices");
            Click("CloseButton");
            WaitForScreen("SEARCH WORKOUT");
            Click("userButton");
            WaitForScreen("PERSONAL DATA");
        }

        [Fact]
        public void AvatarSetupOffersTheUnlockedJerseysOnly()
        {
            LogInAs("tomas.berg@example.com", "Tomas-rides-2");
            // The user as loaded, whose jersey, colour, gender and skin colour finally writes
            // back.
            UserData before = Service<IUserManager>().GetUser();
            try
            {
                Click("UserView");
                WaitForScreen("AppearanceSettingsButton");
                Click("AppearanceSettingsButton");
                WaitForScreen("button Jersey");
                Click("button Jersey");
                // Champion is a career jersey of a level Tomas has not reached: locked, not offered.
                Assert.DoesNotContain("Champion", WaitForScreen("contentView \"Classic\""));
                Click("Classic");
                // Slide returns the colour that the server record is compared with below.
                string jerseyColor = Slide(0.3f);
                Click("backButton");
                Click("button Gender");
                WaitForScreen("contentView \"Female\"");
                Click("Female");
                string skinColor = Slide(0.2f);
                Click("backButton");
                Click("button Frame");
                WaitForScreen("contentView \"Time trial bike\"");
                Click("Time trial bike");
                Click("backButton");

                // The gender reaching the server shows the setup was saved before the other fields
                // are compared.
                Poll(() => (string)server.Host.Data.FindUser(2)["sex"] == "female");
                JsonObject saved = server.Host.Data.FindUser(2);
                // Jersey 1 is Classic, with the two colours picked by the slider.
                Assert.Equal((1, jerseyColor, skinColor), ((int)saved["jerseyId"], (string)saved["jerseyColor"], (string)saved["skinColor"]));
                // Opened again and left with Back, the body type keeps the saved skin colour.
                string savedSkinColor = Service<IUserManager>().GetUser().SkinColor;
                Click("button Gender");
                WaitForScreen("contentView \"Female\"");
                // Waiting a second first gives the body-type screen time to set up before Back.
                player.Execute("wait 1");
                Click("backButton");
                WaitForScreen("button Frame");
                Assert.Equal(savedSkinColor, Service<IUserManager>().GetUser().SkinColor);
                // After a restart the bike type is still the time trial one, so it was stored, not
                // just held in memory.
                Restart();
                WaitForScreen("StartButton");
                Assert.Equal(BikeType.TimeTrial, Service<DeviceSetManager>().BikeDeviceSet.BikeType);
            }
            finally
            {
                // Puts back the road bike and the user's original appearance, then waits for the
                // server to show male again.
                Service<DeviceSetManager>().BikeDeviceSet.BikeType = BikeType.Road;
                Service<IUserManager>().Save(u => (u.JerseyId, u.JerseyColor, u.Gender, u.SkinColor) = (before.JerseyId, before.JerseyColor, before.Gender, before.SkinColor));
                Poll(() => (string)server.Host.Data.FindUser(2)["sex"] == "male");
            }
        }

        // Drags the colour slider of the open part screen; returns the colour it picks.
        private string Slide(float value)
        {
            // Searched from the whole canvas, so the first colorSlider in depth-first order is
            // used.
            GameObject slider = Find(player.Canvas.transform, "colorSlider");
            slider.GetComponent<UIColorSlider>().Value = value;
            // The handle dot's background colour as a hex RGB string is the colour that was
            // picked.
            return Find(slider.transform, "handleColorDot").GetComponent<UIView>().BackgroundColor.ToHexRGB();
        }

        private void LogInAs(string email, string password)
        {
            ForgetRememberedUser();
            LogIn(email, password);
        }

        private void OpenWorkout(string search)
        {
            Click("Cycling");
            WaitForScreen("WorkoutButton");
            Click("WorkoutButton");
            WaitForScreen("SEARCH WORKOUT");
            player.Execute("type SearchInput " + search);
            WaitForScreen("1 RESULTS");
            Click("WorkoutCardSmall");
            WaitForScreen("selectedWorkoutCard");
        }

        private static GameObject Find(Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                // Depth-first: a child named name wins, otherwise its subtree is searched before
                // the next child; returns null when nothing matches.
                GameObject found = child.name == name ? child.gameObject : Find(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
