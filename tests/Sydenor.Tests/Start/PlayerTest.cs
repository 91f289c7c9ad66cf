using System;
using System.Diagnostics;
using ANT_Managed_Library;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Host;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.Start
{
    /// <summary>
    /// A test of the program from its start: the Player's scene against the servers' stand-in,
    /// driven by the Player's commands. Dispose destroys the scene, runs the frame that destroys it
    /// and ends the frame loop. Subclasses go in the servers' collection.
    /// </summary>
    public abstract class PlayerTest : IDisposable
    {
        protected readonly ServerFixture server;

        protected Player player;

        protected PlayerTest(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
            FrameRunner.FixedStep = 0.1f;
            // The simulated devices start as a new run finds them, whatever an earlier test set.
            AntStandIn.Reset();
            player = new Player(null);
        }

        /// <summary>
        /// A service of the app's backend, set up first if no start did it yet.
        /// </summary>
        protected static T Service<T>()
        {
            AppBootstrapper.Init();
            return IoC.Get<T>();
        }

        /// <summary>
        /// Forgets the user that an earlier start remembered, as a fresh install has none.
        /// </summary>
        protected static void ForgetRememberedUser()
        {
            Service<AppSettingsManager>().Save(settings => settings.LoggedUser = 0);
        }

        protected void LogIn(string email, string password)
        {
            WaitForScreen("LoginButton");
            player.Execute("type NameInput " + email);
            player.Execute("type PasswordInput " + password);
            player.Execute("click LoginButton");
            WaitForScreen("StartButton");
        }

        public void Dispose()
        {
            CloseScene();
            FrameRunner.FixedStep = 0f;
            FrameRunner.RunFrame();
            FrameRunner.Stop();
            RemoveUserServices();
        }

        /// <summary>
        /// Closes the scene and starts the Player again, as a new run does on the same data.
        /// </summary>
        protected void Restart()
        {
            CloseScene();
            FrameRunner.RunFrame();
            RemoveUserServices();
            player = new Player(null);
        }

        // The signed-in user's services end with the run, as the program's quitting removes them,
        // so that none of them answers the messages of a later run in this process.
        private static void RemoveUserServices()
        {
            IoC.Get<UserContainer>().RemoveAll();
        }

        private void CloseScene()
        {
            UnityEngine.Object.Destroy(player.Canvas);
            UnityEngine.Object.Destroy(UnityEngine.EventSystems.EventSystem.current.gameObject);
            UnityEngine.Object.Destroy(GameObject.Find("Map"));
            UnityEngine.Object.Destroy(GameObject.Find("AR"));
        }

        /// <summary>
        /// Waits for the element, then clicks it.
        /// </summary>
        protected void Click(string nameOrText)
        {
            WaitForScreen(nameOrText);
            Assert.Equal("", player.Execute("click " + nameOrText));
        }

        /// <summary>
        /// Puts back the route, route filter and saved positions of the settings copied before a ride,
        /// for the tests that start from them.
        /// </summary>
        protected static void RestoreRideSettings(UserSettingsData settings)
        {
            if (settings != null)
            {
                Service<IUserManager>().Save(s =>
                {
                    s.SelectedRouteId = settings.SelectedRouteId;
                    s.LastSelectedRouteFilter = settings.LastSelectedRouteFilter;
                    s.RouteLastPositions = settings.RouteLastPositions;
                });
            }
        }

        /// <summary>
        /// On the dashboard, chooses the one route the search finds in the select-route screen's tab.
        /// </summary>
        protected void ChooseRoute(string name, string tab = "tab1")
        {
            Click("SelectRouteButton");
            Click(tab);
            // The tab's own list is there first, so that no late list of the tab replaces the
            // search's result.
            Poll(() => !player.DescribeScreen().Contains("resultsLabel \"0 RESULTS\""));
            player.Execute("type SearchInput " + name);
            WaitForScreen("1 RESULTS");
            Click("RouteCard");
            WaitForScreen("routeNameLabel \"" + name);
        }

        /// <summary>
        /// Runs frames until the condition holds, for at most 30 seconds of real time.
        /// </summary>
        protected void Poll(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                player.Frame();
                System.Threading.Thread.Sleep(5);
            }
            Assert.True(condition(), player.DescribeScreen());
        }

        /// <summary>
        /// Runs frames until the screen shows the text, for at most a minute of real time; returns
        /// the screen.
        /// </summary>
        protected string WaitForScreen(string text)
        {
            var clock = Stopwatch.StartNew();
            string screen = player.DescribeScreen();
            while (!screen.Contains(text) && clock.Elapsed < TimeSpan.FromMinutes(1))
            {
                player.Frame();
                System.Threading.Thread.Sleep(5);
                screen = player.DescribeScreen();
            }
            Assert.True(screen.Contains(text), "'" + text + "' not on the screen:\n" + screen);
            return screen;
        }
    }
}
