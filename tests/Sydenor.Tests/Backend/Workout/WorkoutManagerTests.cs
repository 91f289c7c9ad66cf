/*
 * Drives the workout manager against the test server as a signed-in account. It covers search,
 * category listing, workout detail with intervals and instructions, the account's efforts on a
 * workout, and adding and removing favourites. Category items arrive as a message rather than as a
 * return value. A MessageRecorder collects them, and Until polls until the one for the wanted
 * category appears.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Xunit;

namespace Sydenor.Tests.Backend.Workout
{
    [Collection(ServerCollection.Name)]
    public class WorkoutManagerTests
    {
        public WorkoutManagerTests(ServerFixture server)
        {
            // The fixture is needed only to point the backend at its server.
            server.UseServerIni();
        }

        [Fact]
        public async Task WorkoutsAreFoundByNameAndCategoryOpenedWithDetailEffortsAndFavourites()
        {
            SimpleContainer container = TestBackend.Start();
            var messages = new MessageRecorder(container);
            UserData user = await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var workouts = container.GetInstance<WorkoutManager>();

            Assert.Equal(new[] { 301 }, (await workouts.SearchWorkouts("spin")).Select(w => w.Id));
            int tests = (await workouts.RefreshCategories()).Single(c => c.Name == "Tests").Id;
            // The out value is ignored; the result is taken from the refreshed message instead.
            workouts.GetCategoryItems(tests, out _);
            var listed = await Until(() => messages.Of<WorkoutsCategoryItemsRefreshedMessage>().FirstOrDefault(m => m.CategoryId == tests));
            // The Tests category is expected to hold just the FTP test workout.
            Assert.Equal(new[] { WorkoutManager.FtpTestWorkoutId }, listed.Data.Select(w => w.Id));

            WorkoutData detail = await workouts.GetFreshWorkoutAsync(301, CancellationToken.None);
            // Intervals keep the server's order: 600, 1800, then 300.
            Assert.Equal(new[] { 600f, 1800f, 300f }, detail.Intervals.Select(i => i.Duration));
            Assert.Equal("Hold a steady tempo.", detail.Instructions[1].Text);
            var efforts = await workouts.GetWorkoutEfforts(301, user.Username);
            // Efforts come with the higher id first, and the first one's If is NaN rather than 0.
            Assert.Equal(new[] { 5002, 5001 }, efforts.Select(e => e.Id));
            Assert.True(float.IsNaN(efforts[0].If));

            await workouts.AddToFavourites(302);
            // Only a fresh fetch is trusted to show the favourite change.
            Assert.True((await workouts.GetFreshWorkoutAsync(302, CancellationToken.None)).IsFavourite);
            await workouts.RemoveFromFavourites(302);
            Assert.False((await workouts.GetFreshWorkoutAsync(302, CancellationToken.None)).IsFavourite);
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 s, checks once more at the deadline, then throws
        /// TimeoutException.
        /// </summary>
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
