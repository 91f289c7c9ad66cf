/*
 * Checks the workout-of-the-day listing and import for a connected user, and the not-authorized
 * error for a user without the connection. The first container lists exactly one planned workout,
 * imports it by id and then finds it through WorkoutManager's search. A second container, signed
 * in as another user, must throw.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.TrainingPeaks;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Xunit;

namespace Sydenor.Tests.Backend.TrainingPeaks
{
    [Collection(ServerCollection.Name)]
    public class TrainingPeaksManagerTests
    {
        public TrainingPeaksManagerTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        [Fact]
        public async Task WorkoutOfTheDayIsListedAndImportedAndAnUnconnectedUserGetsNotAuthorized()
        {
            SimpleContainer container = TestBackend.Start();
            UserData user = await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var trainingPeaks = container.GetInstance<TrainingPeaksManager>();

            TrainingPeaksData planned = Assert.Single(await trainingPeaks.GetTrainingPeaksWorkoutsOfDay(false, CancellationToken.None));
            Assert.Equal(215, planned.Ftp_tp);
            WorkoutData imported = await trainingPeaks.ImportTrainingPeaksWorkoutById(planned.Id, CancellationToken.None);
            Assert.Equal(planned.Workout.Name, imported.Name);
            Assert.Equal(7, imported.Intervals.Count);
            // The search must return the imported workout by its id, with the signed-in user as
            // author.
            Assert.Contains(await container.GetInstance<WorkoutManager>().SearchWorkouts(planned.Workout.Name), w => w.Id == imported.Id && w.AuthorUserId == user.Id);

            SimpleContainer other = TestBackend.Start();
            await TestBackend.SignInAsync(other, "tomas.berg@example.com", "Tomas-rides-2");
            // For the second user the listing call throws ApiNotAuthorizedException instead of
            // returning a list.
            await Assert.ThrowsAsync<ApiNotAuthorizedException>(() => other.GetInstance<TrainingPeaksManager>().GetTrainingPeaksWorkoutsOfDay(true, CancellationToken.None));
        }
    }
}
