using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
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
        private const string ErgFile = "[COURSE HEADER]\nDESCRIPTION = Three steps up.\nFILE NAME = Stairs 3x5\nMINUTES WATTS\n"
            + "[END COURSE HEADER]\n[COURSE DATA]\n0.00\t150\n5.00\t150\n5.00\t200\n10.00\t200\n10.00\t250\n15.00\t250\n[END COURSE DATA]\n";

        public WorkoutManagerTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        [Fact]
        public async Task WorkoutsAreFoundByNameAndCategoryOpenedAndFavouredAndAnImportedOneIsListedRenamedAndDeleted()
        {
            SimpleContainer container = TestBackend.Start();
            var messages = new MessageRecorder(container);
            UserData user = await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var workouts = container.GetInstance<WorkoutManager>();

            Assert.Equal(new[] { 301 }, (await workouts.SearchWorkouts("spin")).Select(w => w.Id));
            int tests = (await workouts.RefreshCategories()).Single(c => c.Name == "Tests").Id;
            Assert.Empty(workouts.GetCategoryItems(tests, out bool expired));
            Assert.True(expired);
            var listed = await Until(() => messages.Of<WorkoutsCategoryItemsRefreshedMessage>().SingleOrDefault(m => m.CategoryId == tests));
            Assert.Equal(new[] { WorkoutManager.FtpTestWorkoutId }, listed.Data.Select(w => w.Id));

            WorkoutData detail = await workouts.GetFreshWorkoutAsync(301, CancellationToken.None);
            Assert.Equal(new[] { 600f, 1800f, 300f }, detail.Intervals.Select(i => i.Duration));
            Assert.Equal("Hold a steady tempo.", detail.Instructions[1].Text);
            var efforts = await workouts.GetWorkoutEfforts(301, user.Username);
            Assert.Equal(new[] { 5002, 5001 }, efforts.Select(e => e.Id));
            Assert.True(float.IsNaN(efforts[0].If));

            await workouts.AddToFavourites(302);
            Assert.True((await workouts.GetFreshWorkoutAsync(302, CancellationToken.None)).IsFavourite);
            await workouts.RemoveFromFavourites(302);
            Assert.False((await workouts.GetFreshWorkoutAsync(302, CancellationToken.None)).IsFavourite);

            var import = new WorkoutImportRequestData { Content = Encoding.UTF8.GetBytes(ErgFile), FileName = "stairs.erg" };
            WorkoutImportResultData imported = await workouts.ImportWorkout(import);
            Assert.True(imported.IsNew);
            Assert.Equal(new[] { 150f, 200f, 250f }, imported.Workout.Intervals.Select(i => i.PrimaryValue));
            int id = imported.Workout.Id;
            Assert.Contains(await workouts.SearchWorkouts("stairs"), w => w.Id == id && w.AuthorUserId == user.Id);

            Assert.True(await workouts.RenameWorkout(id, "Stairs \"up\""));
            Assert.Equal("Stairs \"up\"", (await workouts.GetFreshWorkoutAsync(id, CancellationToken.None)).Name);
            await workouts.DeleteWorkout(id);
            Assert.Empty(await workouts.SearchWorkouts("stairs"));
            Assert.Null(await workouts.GetFreshWorkoutAsync(id, CancellationToken.None));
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
