/*
 * Checks through a signed-in backend that ILiveSegmentManager returns a route's live segments.
 * Route 12 has one segment with two effort types and three points, and route 11 has none. The
 * class joins the server collection so the shared server fixture exists, and the constructor
 * points the backend at it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;
using Xunit;

namespace Sydenor.Tests.Backend.LiveSegment
{
    [Collection(ServerCollection.Name)]
    public class LiveSegmentManagerTests
    {
        public LiveSegmentManagerTests(ServerFixture server)
        {
            // xUnit builds a new instance for every fact, so this call runs before each test.
            server.UseServerIni();
        }

        [Fact]
        public async Task ARouteGivesItsCompleteSegmentsWithEffortsAndARouteWithoutAnyGivesNone()
        {
            SimpleContainer container = TestBackend.Start();
            await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var segments = container.GetInstance<ILiveSegmentManager>();

            RouteLiveSegments hill = await segments.GetLiveSegmentsAsync(12);
            Assert.Equal(LiveSegmentConnectionType.Common, hill.ConnectionType);
            LiveSegmentItem climb = Assert.Single(hill.Segments);
            Assert.Equal("Chapel climb", climb.Name);
            Assert.Equal(new[] { EffortType.Kom, EffortType.Qom }, climb.Efforts.Select(e => e.Type));
            Assert.Equal(new[] { 0d, 500, 1000 }, climb.Points.Select(p => p.DistanceMeter));
            Assert.Equal(TimeSpan.FromSeconds(70), climb.Points[1].QomTime);

            RouteLiveSegments river = await segments.GetLiveSegmentsAsync(11);
            // A route without segments comes back as an empty list with an Unset connection type,
            // not as null.
            Assert.Equal(LiveSegmentConnectionType.Unset, river.ConnectionType);
            Assert.Empty(river.Segments);
        }
    }
}
