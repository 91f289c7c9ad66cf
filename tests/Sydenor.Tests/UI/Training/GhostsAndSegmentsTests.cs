/*
 * Logs the seeded rider with id 2 in with a subscription and a simulated trainer, rides with ghost
 * riders and a chosen virtual partner, then starts a time trial on another route and follows a
 * live segment to its result. A second test clears the rider's Strava flag on the server and
 * checks that the results lead to the connected apps page. Both tests restore the rider's route,
 * route filter and subscription in finally, since the seeded rider is shared with other tests.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Tests.Start;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI.Training
{
    /// <summary>
    /// Tomas, subscribed, with the trainer at 250 W, rides with ghost riders and a virtual partner,
    /// then a time trial through a Strava live segment; without Strava connected, the summary links to it.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class GhostsAndSegmentsTests : PlayerTest
    {
        public GhostsAndSegmentsTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void GhostRidersAndAChosenPartnerRideBesideAndALiveSegmentShowsItsProgressAndFinish()
        {
            // The subscription is set on the server before LogIn, so the session starts out
            // subscribed.
            server.Host.Data.SetSubscription(2, "STANDARD", TimeSpan.FromDays(30));
            // Starts at 0 so that finally has a value even if LogIn fails; after LogIn it holds
            // the route the rider had selected.
            int route = 0;
            try
            {
                // Clears the remembered user so that LogIn goes through the login screen.
                ForgetRememberedUser();
                LogIn("tomas.berg@example.com", "Tomas-rides-2");
                route = Service<IUserManager>().GetSettings().SelectedRouteId;
                player.Execute("trainer 250 90 140");
                WaitForScreen("routeNameLabel \"River Loop\"");
                Click("StartButton");
                WaitForScreen("ghostRidersValueLabel \"3\"");
                Click("EditButton");
                WaitForScreen("eva.k");
                // The partner view is clicked, and the next wait checks that it became the
                // selected partner.
                Assert.Equal("", player.Execute("click VirtualPartnerView"));
                WaitForScreen("selectedTitle \"Selected\"\ntext   nameLabel \"eva.k\"");
                Click("CloseButton");
                WaitForScreen("virtualPartnersValueLabel \"1\"");
                Click("trainingView");
                // Waiting until 30 seconds of ride time gives the partner and the ghosts time to
                // appear before their names are read.
                string ride = WaitForScreen("trainingTimeLabel \"00:00:30");
                Assert.Contains("riderNameLabel \"eva.k\"", ride);
                Assert.Contains("riderNameLabel \"Ghost 3\"", ride);
                Click("menuButton");
                // Ending the ride asks for confirmation, which RightButton gives, and the activity
                // is then saved.
                Click("EndRideButtonView");
                Click("RightButton");
                WaitForScreen("The activity is saved");
                Click("CloseButton");

                StartCoastRoadTimeTrial();
                WaitForScreen("ApproachingLabel \"Approaching live segment\"");
                WaitForScreen("segmentNameLabel \"Harbour sprint\"\ntext   distanceLabel");
                // The result label starts with 1:, which is the minute part of the segment time.
                WaitForScreen("NameLabel \"Harbour sprint\"\ntext   MainLabel \"1:");
            }
            finally
            {
                RestoreRoute(route);
                // Clears the chosen partners for route 11, so later rides start without a virtual
                // partner.
                new VirtualPartnerManager(Service<IUserManager>()).SaveChosenVirtualPartners(11, new List<VirtualPartnerData>());
            }
        }

        [Fact]
        public void WithoutStravaConnectedTheSummaryOffersTheConnectedAppsPage()
        {
            server.Host.Data.SetSubscription(2, "STANDARD", TimeSpan.FromDays(30));
            JsonObject tomas = server.Host.Data.FindUser(2);
            int route = 0;
            try
            {
                // With the flag false, the summary shows the not-connected label and its button.
                tomas["stravaConnected"] = false;
                ForgetRememberedUser();
                LogIn("tomas.berg@example.com", "Tomas-rides-2");
                route = Service<IUserManager>().GetSettings().SelectedRouteId;
                player.Execute("trainer 250 90 140");
                StartCoastRoadTimeTrial();
                WaitForScreen("titleLabel \"Results\"");
                Click("MainButton");
                WaitForScreen("NotConnectedStravaLabel");
                Click("ConnectStravaAccountButton");
                // A null LastOpenedUrl makes the ?. expression null, which == true treats as not
                // yet.
                Poll(() => Application.LastOpenedUrl?.EndsWith("redirect=%2Faccount%2Fconnected-apps") == true);
            }
            finally
            {
                // Set back so that other tests see the rider connected again.
                tomas["stravaConnected"] = true;
                RestoreRoute(route);
            }
        }

        private void StartCoastRoadTimeTrial()
        {
            ChooseRoute("Coast Road");
            Click("StartButton");
            Click("timeTrialView");
            Click("MainButton");
            WaitForScreen("countDownLabel \"Go!\"");
            // A fixed step of 0.25 makes each frame cover a quarter second of ride, so the segment
            // is reached in fewer frames.
            FrameRunner.FixedStep = 0.25f;
        }

        private void RestoreRoute(int route)
        {
            // Other tests start from the route and filter Tomas had, and no subscription.
            Service<IUserManager>().Save(settings =>
            {
                settings.SelectedRouteId = route;
                settings.LastSelectedRouteFilter = new LastSelectedRouteFilters();
            });
            // A null plan with zero length removes the subscription set at the start of each test.
            server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
        }
    }
}
