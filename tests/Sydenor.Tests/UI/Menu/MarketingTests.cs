using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    [Collection(ServerCollection.Name)]
    public class MarketingTests : MenuPlayerTest
    {
        public MarketingTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void TheUnpaidRiderStartingARideGetsTheLimitedAccessDialog()
        {
            SignIn(NewRider());
            Click("StartButton");
            Click("trainingView");
            WaitForScreen("Your trial has expired");
        }
    }
}
