/*
 * Covers route rules checked mostly without a running backend. Free text becomes a virtual partner
 * filter. A one-lap route is expanded into several laps with repeated splits. A trial account's
 * mandatory route data must include every trial recommended route. The trial test changes the user
 * data held by the shared server host and restores it in finally, so other tests that sign in with
 * the same account see it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.VirtualPartner;
using Xunit;

namespace Sydenor.Tests.Backend.Route
{
    [Collection(ServerCollection.Name)]
    public class RouteRulesTests
    {
        private readonly ServerFixture server;

        public RouteRulesTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        /// <summary>
        /// Exactly one field is set per case. Traced: "12:33" is 12 × 60 + 33 = 753 s, and
        /// "0:12:33" gives the same. "3,5" and "3.5" both give 3.5 W/kg. "anna rides" uses only its
        /// first word as the name.
        /// </summary>
        [Theory]
        [InlineData("anna rides", "anna", null, null)]
        [InlineData("12:33", null, 753d, null)]
        [InlineData("0:12:33", null, 753d, null)]
        [InlineData("3.5", null, null, 3.5f)]
        [InlineData("3,5", null, null, 3.5f)]
        [InlineData("3", null, null, 3f)]
        public void APartnerFilterIsANameATimeOrWattsPerKilogramByItsFirstWord(string text, string name, double? seconds, float? wattKg)
        {
            VirtualPartnerFilter filter = VirtualPartnerFilterHelper.Create(text);
            Assert.Equal(name, filter.UserName);
            Assert.Equal(seconds, filter.Time?.TotalSeconds);
            Assert.Equal(wattKg, filter.WattKg);
        }

        [Fact]
        public void ALappedRouteRepeatsItsSplitsWithALapFinishPerLapAndTheFinishEndsTheLastLap()
        {
            // One 1000 m lap with two geometry points and a single split at its midpoint.
            var lap = new RouteDetailData
            {
                Id = 1,
                RouteInfo = new RouteInfoData { Id = 1, Name = "Lap", Length = 1000, Upclimb = 10 },
                Geometry = new List<RouteGeometryPointData>
                {
                    new RouteGeometryPointData { Distance = 0, Altitude = 100 },
                    new RouteGeometryPointData { Distance = 1000, Altitude = 110 }
                },
                VideoPoints = new List<RouteVideoPointData>(),
                Splits = new List<RouteDetailSplitData> { new RouteDetailSplitData { Distance = 500, Name = "Mid" } }
            };

            // Three laps: length 3000, lap length 1000. Geometry has one point per lap boundary, 0
            // to 3000, because the shared boundaries appear only once.
            RouteDetailData race = MultiLapRouteUtils.CreateMultiLapRouteDetail(lap, 3);
            Assert.Equal(3000, race.RouteInfo.Length);
            Assert.Equal(1000, race.RouteInfo.LapLength);
            Assert.Equal(new[] { 0d, 1000, 2000, 3000 }, race.Geometry.Select(p => p.Distance));
            List<RouteDetailSplitData> splits = RouteUtils.InitSplitsFromRoute(race);
            // Traced: the 500 m split repeats at 1500 and 2500. Each lap end at 1000, 2000 and
            // 3000 becomes a lap finish with index 0, 1 and 2; the other splits carry -1, and 3000
            // is also the race finish.
            Assert.Equal(new[] { 500d, 1000, 1500, 2000, 2500, 3000 }, splits.Select(s => s.Distance));
            Assert.Equal(new[] { -1, 0, -1, 1, -1, 2 }, splits.Select(s => s.LapFinishIndex));
            // 2500 m into a race of 1000 m laps is 500 m into the third lap.
            Assert.Equal(500, MultiLapRouteUtils.GetLapDistance(2500, race.RouteInfo.LapLength));
        }

        [Fact]
        public async Task ATrialUserCyclesOnlyOnceTheTrialRoutesAreStored()
        {
            var data = server.Host.Data;
            int tomas = (int)data.FindUserByEmail("tomas.berg@example.com")["id"];
            data.SetTrial(tomas, "FIRSTRIDE", TimeSpan.FromDays(1));
            try
            {
                SimpleContainer container = TestBackend.Start();
                await TestBackend.SignInAsync(container, "tomas.berg@example.com", "Tomas-rides-2");
                var routes = container.GetInstance<RouteManager>();

                Assert.True(routes.HasTrial);
                // Init must both report success and leave MandatoryDataReady set before the trial
                // routes are looked up.
                Assert.True(await routes.MandatoryDataInit(CancellationToken.None));
                Assert.True(routes.MandatoryDataReady);
                Assert.All(DefaultRoute.TrialRecommendedRoutes, id => Assert.NotNull(routes.GetRouteInfo(id)));
            }
            finally
            {
                // A null trial with zero length clears it even when an assertion above has thrown.
                data.SetTrial(tomas, null, TimeSpan.Zero);
            }
        }
    }
}
