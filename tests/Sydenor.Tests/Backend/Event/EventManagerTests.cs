/*
 * Drives EventManager end to end against the test server after signing in with a test account. One
 * test lists events by filter, reads race and group ride details, registers for a password race
 * and unregisters, then synchronises server time. The steps depend on each other: registration
 * changes what the UserInvolved filter returns.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Api;
using Sydenor.Backend.Event;
using Sydenor.Backend.User.Settings;
using Xunit;

namespace Sydenor.Tests.Backend.Event
{
    [Collection(ServerCollection.Name)]
    public class EventManagerTests
    {
        public EventManagerTests(ServerFixture server)
        {
            // The fixture is shared across the collection, so its settings are applied again for
            // each test instance.
            server.UseServerIni();
        }

        [Fact]
        public async Task EventsAreListedByFilterDetailedAndAPasswordRaceTakesTheRightPasswordOnlyAndServerTimeIsSynchronised()
        {
            SimpleContainer container = TestBackend.Start();
            await TestBackend.SignInAsync(container, "tomas.berg@example.com", "Tomas-rides-2");
            var events = container.GetInstance<EventManager>();
            CancellationToken none = CancellationToken.None;

            var races = await events.GetEventsFromApi(new ApiEventFilter { Type = EventType.Race, SuitableForCycling = true }, none);
            Assert.Equal(new[] { 101 }, races.Select(e => e.Id));
            Assert.Equal(new[] { 102 }, (await events.GetEventsFromApi(new ApiEventFilter { SuitableForRunning = true }, none)).Select(e => e.Id));
            EventData race = await events.GetOnlineRaceDetailFromApi(101, SportProfile.Cycling, none);
            Assert.True(race.PasswordRequired);
            // The race is for cycling, so asking for it as a running event gives null rather than
            // a detail.
            Assert.Null(await events.GetOnlineRaceDetailFromApi(101, SportProfile.Running, none));
            GroupRideData ride = await events.GetGroupRideDetailFromApi(102, none);
            Assert.Equal(GroupRideMode.Magnet, ride.Mode);
            Assert.Equal(2, ride.MagnetModeSpline.Count);
            Assert.Equal(12, ride.VirtualLeaderData.RouteId);
            // The last distance of the virtual leader's series is the end of its route data.
            Assert.Equal(3000, ride.VirtualLeaderData.TimeSeries[SydenorAttribute.Distance].Last());

            // A wrong password throws and leaves the racer list empty, so the refusal changes
            // nothing.
            await Assert.ThrowsAnyAsync<ApiErrorException>(() => events.Register(race, "sprint", none));
            Assert.Empty(race.RacerIds);
            await events.Register(race, "tempo", none);
            var mine = new ApiEventFilter { UserInvolved = true };
            // After registering, the user's own events list the race.
            Assert.Equal(new[] { 101 }, (await events.GetEventsFromApi(mine, none)).Select(e => e.Id));
            await events.Unregister(race, none);
            Assert.Empty(race.RacerIds);
            Assert.Empty(await events.GetEventsFromApi(mine, none));

            await events.SynchronizeServerTimeAsync();
            Assert.True(events.ServerTimeSynchronized);
            // A synchronised server time must lie within one second of the local UTC clock.
            Assert.InRange((events.ServerTimeUtc - DateTime.UtcNow).TotalSeconds, -1, 1);
        }
    }
}
