/*
 * Queries virtual partners for route 11 by filter and loads the signed-in account's personal best.
 * It saves a chosen list and reads it back through a second manager instance, then loads the
 * chosen partners' rides. Each loaded ride is checked against the record the server host stores:
 * its distance samples must equal the record's, and the record's duration must match where those
 * samples first reach 4000 m.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Xunit;

namespace Sydenor.Tests.Backend.Route
{
    [Collection(ServerCollection.Name)]
    public class VirtualPartnerManagerTests
    {
        private readonly ServerFixture server;

        public VirtualPartnerManagerTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        [Fact]
        public async Task PartnersAreFoundByFilterTheOwnBestRideIsThePersonalBestAndTheChosenOnesAreKeptAndRidden()
        {
            SimpleContainer container = TestBackend.Start();
            await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var userManager = container.GetInstance<IUserManager>();
            var partners = new VirtualPartnerManager(userManager);

            // Rides that other tests uploaded (ids from 20001) are records too.
            var strong = (await VirtualPartnerManager.GetVirtualPartners(11,
                VirtualPartnerFilterHelper.Create("3.5", VirtualPartnerOrderBy.Time, VirtualPartnerOrderDirection.Ascending), 10, 0)).Where(p => p.ActivityId < 20001).ToList();
            Assert.Equal(new[] { 7003, 7002 }, strong.Select(p => p.ActivityId));
            Assert.Equal(3.5f, strong[0].AveragePowerPerKg);
            // A text that is not a time or a number filters by user name and finds only 7004.
            var slow = await VirtualPartnerManager.GetVirtualPartners(11, VirtualPartnerFilterHelper.Create("eva"), 10, 0);
            Assert.Equal(new[] { 7004 }, slow.Select(p => p.ActivityId));

            // The account's own best ride on route 11 is 7002, returned as MyPersonalBest in
            // TimeTrial mode.
            VirtualPartnerData best = await partners.LoadPersonalBest(11, CancellationToken.None);
            Assert.Equal(7002, best.ActivityId);
            Assert.Equal(VirtualPartnerType.MyPersonalBest, best.Type);
            Assert.Equal(RouteRecordMode.TimeTrial, best.RecordMode);

            // Concat keeps the order strong, then slow; reading through a new manager shows the
            // list outlives the instance that saved it, in saved order.
            partners.SaveChosenVirtualPartners(11, strong.Concat(slow).ToList());
            Assert.Equal(new[] { 7003, 7002, 7004 }, new VirtualPartnerManager(userManager).LoadChosenVirtualPartners(11).Select(p => p.ActivityId));
            VirtualPartnerResult rides = await partners.LoadVirtualPartnersAndActivities(11, CancellationToken.None);
            Assert.True(rides.IsValid);
            // The order of rides.Data is not asserted, so the ids are sorted before comparing.
            Assert.Equal(new[] { 7002, 7003, 7004 }, rides.Data.Select(r => r.Value.Id).OrderBy(id => id));
            // Each ride is the samples its record carries, and the record's time theirs to the 4 km finish.
            foreach (var ride in rides.Data)
            {
                // Worked example: if distance first reaches 4000 at index 240, the duration must
                // be 241 s.
                Assert.Equal(ride.Value.Timeseries[SydenorAttribute.Distance].FindIndex(d => d >= 4000) + 1, ride.Key.Duration.TotalSeconds);
                lock (server.Host.Data.Sync)
                {
                    // The record is found under the same lock by its workoutid, which must equal
                    // the loaded ride's id.
                    JsonNode record = server.Host.Data.FindRoute(11)["records"].AsArray().Single(r => (int)r["workoutid"] == ride.Value.Id);
                    Assert.Equal(record["timeseries"]["12"].AsArray().Select(d => (double)d), ride.Value.Timeseries[SydenorAttribute.Distance]);
                }
            }
        }
    }
}
