using System;
using System.Diagnostics;
using System.Threading;
using ANT_Managed_Library;
using Sydenor.Backend.User;
using Sydenor.Tests.Start;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Sydenor.Tests.UI.Workout
{
    /// <summary>
    /// Step 16's jobs run from the Player: workouts, profile, career, achievements and the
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
            OpenWorkout("Easy");
            Click("favouriteButton");
            string favourite = WaitForScreen("favouriteButton \"Remove\"");
            Click("favouriteButton");
            WaitForScreen("favouriteButton \"Add to favourites\"");
            Click("selectedWorkoutCard");
            Assert.Contains("ifValueLabel \"0.64\"", WaitForScreen("EFFORT HISTORY"));

            Click("startWorkoutButton");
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
        public void WeightEditedInTheProfileIsSavedAndSent()
        {
            LogInAs("tomas.berg@example.com", "Tomas-rides-2");
            double weight = server.Host.Data.FindUser(2)["weight"].GetValue<double>() + 1;
            Click("UserView");
            WaitForScreen("PERSONAL DATA");
            // The Player's click does not select what it clicks, as a pointer press does; the
            // row and then its field are selected here, as the press and the typing would.
            GameObject item = Find(player.Canvas.transform, "WeightItem");
            EventSystem.current.SetSelectedGameObject(item);
            Click("WeightItem");
            TMP_InputField field = item.GetComponentInChildren<TMP_InputField>();
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            field.text = weight.ToString();
            player.Execute("key Return");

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
            WaitForScreen("achievementView");
            Click("achievementView");

            string detail = WaitForScreen("Achievement completed");
            Assert.Contains("nameLabel \"First ride\"", detail);
            Assert.Contains("pointsLabel \"+50\"", detail);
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
                GameObject found = child.name == name ? child.gameObject : Find(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void Click(string name)
        {
            Assert.Equal("", player.Execute("click " + name));
        }

        private void Poll(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                player.Frame();
                Thread.Sleep(5);
            }
            Assert.True(condition());
        }
    }
}
