/*
 * Checks the upgrade button on the workout screen for riders with and without a subscription set
 * on the test server. For the unpaid rider, the click must open the web checkout. For the
 * subscribed rider, the screen is read once its first tab shows and must contain no buy button.
 */
using System;
using System.Text.Json.Nodes;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    [Collection(ServerCollection.Name)]
    public class SubscriptionTests : MenuPlayerTest
    {
        public SubscriptionTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void TheUnpaidRiderGetsTheUpgradeButtonWhichOpensTheWebCheckout()
        {
            SignIn(NewRider());
            Click("WorkoutButton");
            Click("buyButton");
            // Only the encoded redirect at the end is checked, as the address before it carries a
            // sign-in token.
            Until(() => Application.LastOpenedUrl.EndsWith("redirect=%2Fsubscription%2Fcheckout"), "the web checkout");
        }

        [Fact]
        public void TheSubscribedCyclistGetsNoUpgradeButton()
        {
            JsonObject rider = NewRider();
            server.Host.Data.SetSubscription((int)rider["id"], "STANDARD", TimeSpan.FromDays(30));
            SignIn(rider);
            // The subscription is polled on the user manager first, so the screen is not read
            // before the Player knows of it.
            Until(() => UserSubscriptionHelper.HasSubscription(Service<IUserManager>().GetUser()?.Subscription), "the subscription");
            Click("WorkoutButton");
            Assert.DoesNotContain("buyButton", WaitForScreen("tab0"));
        }
    }
}
