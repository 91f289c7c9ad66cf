/*
 * Exercises RouteManager from signed-in backends against the server host's route data. It covers
 * categories and routes per sport profile, name search, route detail geometry with the RouteUtils
 * calculations on it, favouring and rating, and recommendations through the Recombee client. Much
 * of the manager's work finishes in the background and is announced by messages. The tests
 * therefore record messages and poll with Until, which returns the first non-null value within 10
 * s or throws TimeoutException.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Recombee.ApiClient;
using Sydenor.Backend.Recombee;
using Sydenor.Backend.Recombee.Models;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.Backend.User.Settings;
using Xunit;

namespace Sydenor.Tests.Backend.Route
{
    [Collection(ServerCollection.Name)]
    public class RouteManagerTests
    {
        private readonly ServerFixture server;

        public RouteManagerTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        [Fact]
        public async Task TheCatalogueListsTheSportsCategoriesRoutesSearchAndInfoAndHidesRunningRoutesWhileCycling()
        {
            SimpleContainer container = TestBackend.Start();
            var messages = new MessageRecorder(container);
            await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var routes = container.GetInstance<RouteManager>();

            Assert.Equal(SportProfile.Cycling, routes.ActiveSportProfile);
            await routes.RefreshCategories();
            // Categories keep the server's order; for the cycling profile that is Flat, then
            // Climbs.
            Assert.Equal(new[] { "Flat", "Climbs" }, routes.GetCategories(out bool _).Select(c => c.Name));
            // Category 1 has not been loaded yet, so reading it gives an empty list flagged as
            // expired.
            Assert.Empty(routes.GetRoutesInfo(1, out bool expired));
            Assert.True(expired);
            RoutesInfoRefreshedMessage listed = await Until(() => messages.Of<RoutesInfoRefreshedMessage>().FirstOrDefault(m => m.CategoryId == 1));
            // The stored list is read once the refresh has also marked it fresh.
            var stored = await Until(() => routes.GetRoutesInfo(1, out bool stale) is var r && !stale && r.Count == 3 ? r : null);
            Assert.Equal(new[] { 11, 13, 14 }, stored.Select(r => r.Id));
            Assert.Equal("Lake Laps", (await Until(() => routes.GetRouteInfo(14))).Name);
            // The lap fields are read from the message payload, not from the stored list.
            RouteInfoData lapped = listed.RoutesInfo.Single(r => r.Id == 14);
            Assert.True(lapped.IsMultiLap);
            Assert.Equal(2000, lapped.LapLength);
            // Search ignores case and is not limited to category 1: "HILL" finds route 12, which
            // is not in that category's list, while "park" finds nothing under the cycling
            // profile.
            Assert.Equal(new[] { 12 }, (await routes.SearchRoutes(new RouteSearchFilter { Name = "HILL" })).Select(r => r.Id));
            Assert.Empty(await routes.SearchRoutes(new RouteSearchFilter { Name = "park" }));

            // The profile is set before RefreshCategories, so the refresh returns the running
            // categories and search then finds the running route 20.
            routes.ActiveSportProfile = SportProfile.Running;
            await routes.RefreshCategories();
            Assert.Equal(new[] { "Climbs", "Park runs" }, routes.GetCategories(out bool _).Select(c => c.Name));
            Assert.Equal(new[] { 20 }, (await routes.SearchRoutes(new RouteSearchFilter { Name = "park" })).Select(r => r.Id));
        }

        [Fact]
        public async Task TheRouteDetailHasGeometryFromWhichAltitudeSlopeAndSplitsFollow()
        {
            SimpleContainer container = TestBackend.Start();
            await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var routes = container.GetInstance<RouteManager>();

            // After this call the detail is also stored, which lets GetRouteDetail(12) at the end
            // return the same four points without awaiting.
            RouteDetailData hill = await routes.GetFreshRouteDetailAsync(12);
            Assert.Equal(new[] { 0d, 1000, 2000, 3000 }, hill.Geometry.Select(p => p.Distance));
            // 500 m lies halfway between the 0 and 1000 m geometry points, and 1500 m between the
            // 1000 and 2000 m points; both values are compared to six decimals.
            Assert.Equal(227.5, RouteUtils.GetAltitude(hill.Geometry, 500), 6);
            Assert.Equal(0.045, RouteUtils.GetSlope(hill.Geometry, 1500), 6);
            Assert.Equal(330, RouteUtils.MaxAltitude(hill.Geometry));
            // The splits fall on the 1000, 2000 and 3000 m geometry points, not on the 0 m start.
            Assert.Equal(new[] { 1000d, 2000, 3000 }, RouteUtils.InitSplitsFromRoute(hill).Select(s => s.Distance));
            Assert.Equal(375000, hill.VideoPoints.Last().VideoTime);
            Assert.Equal(4, routes.GetRouteDetail(12).Geometry.Count);
        }

        [Fact]
        public async Task FavouringAndRatingARouteRefreshItsDetailAndTheCategories()
        {
            SimpleContainer container = TestBackend.Start();
            var messages = new MessageRecorder(container);
            await TestBackend.SignInAsync(container, "tomas.berg@example.com", "Tomas-rides-2");
            var routes = container.GetInstance<RouteManager>();
            // This account begins without a Favourites category, so its later appearance can only
            // come from AddToFavourites.
            Assert.DoesNotContain(await routes.RefreshCategories(), c => c.Name == "Favourites");

            // AddToFavourites is not awaited; its effect is known only when a
            // RouteCategoriesRefreshedMessage that holds Favourites arrives, and only then is the
            // stored detail checked.
            routes.AddToFavourites(13);
            await Until(() => messages.Of<RouteCategoriesRefreshedMessage>().LastOrDefault(m => m.Categories.Any(c => c.Name == "Favourites")));
            Assert.True(routes.GetRouteDetail(13).RouteInfo.IsFavourite);

            routes.RateRoute(13, 2);
            // The ?. operator skips messages that carry no detail. The test waits for the refresh
            // that shows one rating, then checks that it holds the value 2 just given.
            RouteDetailRefreshedMessage rated = await Until(() => messages.Of<RouteDetailRefreshedMessage>().LastOrDefault(m => m.RouteDetail?.RouteInfo.RatingCount == 1));
            Assert.Equal(2, rated.RouteDetail.RouteInfo.Rating);

            // Counting the messages first lets Skip(before) wait for a message published after the
            // removal, not one that already arrived.
            int before = messages.Of<RouteCategoriesRefreshedMessage>().Count;
            routes.RemoveFromFavourites(13);
            await Until(() => messages.Of<RouteCategoriesRefreshedMessage>().Skip(before).FirstOrDefault());
            Assert.DoesNotContain(routes.GetCategories(out bool _), c => c.Name == "Favourites");
            Assert.False(routes.GetRouteDetail(13).RouteInfo.IsFavourite);
        }

        [Fact]
        public async Task RecommendedRoutesAreListedAndARouteRecommendsTheNextOneToRide()
        {
            // ServiceUrl is static and set before the container starts, so the Recombee client
            // sends its calls to the host's recombee path; it stays set for every later client.
            RecombeeClient.ServiceUrl = server.Host.BaseUrl + "recombee";
            SimpleContainer container = TestBackend.Start();
            var messages = new MessageRecorder(container);
            await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var routes = container.GetInstance<RouteManager>();

            // GetRecommended is not awaited here; the list is read from the
            // RecommendedRoutesRefreshedMessage it leads to.
            routes.GetRecommended();
            var recommended = await Until(() => messages.Of<RecommendedRoutesRefreshedMessage>().FirstOrDefault());
            Assert.Equal(new[] { 11, 12 }, recommended.RecommendedRoutes.Select(r => r.Route.Id));
            Assert.Equal(RecommendationType.Featured, recommended.RecommendedRoutes[0].Reason);

            var recombee = container.GetInstance<IRecombeeManager>();
            RecombeeResult<RecombeeItemData> next = await recombee.RecommendRideNextRoute("18");
            Assert.Equal(19, next.Result.SydenorId);
            // Passing the first answer's RecommId changes the result: for the same route, 19 came
            // first and 11 comes next.
            Assert.Equal(11, (await recombee.RecommendRideNextRoute("18", next.RecommId)).Result.SydenorId);
        }

        private static async Task<T> Until<T>(Func<T> value) where T : class
        {
            var clock = Stopwatch.StartNew();
            while (value() == null && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                await Task.Delay(20);
            }
            return value() ?? throw new TimeoutException("Nothing arrived in 10 s");
        }
    }
}
