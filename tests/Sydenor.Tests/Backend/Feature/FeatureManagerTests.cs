/*
 * Checks that FeatureManager loads the flags of the user it was given and answers HasFlag from
 * them. The second test rewrites a user's flag list on the shared fixture, so it restores the list
 * in a finally block to keep other tests unaffected.
 */
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Sydenor.Backend.Feature;
using Xunit;

namespace Sydenor.Tests.Backend.Feature
{
    [Collection(ServerCollection.Name)]
    public class FeatureManagerTests
    {
        private readonly ServerFixture server;

        public FeatureManagerTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        [Fact]
        public async Task FlagsAreLoadedForTheUserSetAndAnsweredByHasFlag()
        {
            var features = TestBackend.Start().GetInstance<FeatureManager>();

            features.SetUserId(1);
            // Flags are fetched only on refresh, so a new user id has no effect until this
            // completes.
            await features.RefreshAsync();
            Assert.True(features.HasFlag(FeatureFlag.BrazeIntegration));
            Assert.False(features.HasFlag(FeatureFlag.SydenorVideoPlayerV2));

            features.SetUserId(2);
            await features.RefreshAsync();
            Assert.False(features.HasFlag(FeatureFlag.BrazeIntegration));
        }

        [Fact]
        public async Task FlagNamesMatchIgnoringCaseAndUnknownNamesAreLeftOut()
        {
            JsonObject user = server.Host.Data.FindUser(2);
            try
            {
                lock (server.Host.Data.Sync)
                {
                    // The lowercase name checks that matching ignores case; the unknown name
                    // checks that it is dropped rather than mapped to Unknown.
                    user["features"] = new JsonArray("brazeintegration", "NoSuchFlag");
                }
                var features = TestBackend.Start().GetInstance<FeatureManager>();

                features.SetUserId(2);
                await features.RefreshAsync();

                Assert.True(features.HasFlag(FeatureFlag.BrazeIntegration));
                // Unknown answers false even though an unmatched name was in the list.
                Assert.False(features.HasFlag(FeatureFlag.Unknown));
            }
            finally
            {
                // The change is undone under the same lock, since the fixture data is shared with
                // the server.
                lock (server.Host.Data.Sync)
                {
                    user["features"] = new JsonArray();
                }
            }
        }
    }
}
