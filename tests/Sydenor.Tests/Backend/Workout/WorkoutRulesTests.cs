using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Workout;
using Xunit;

namespace Sydenor.Tests.Backend.Workout
{
    /// <summary>
    /// In the servers' collection because WorkoutManager reads AppConfig when it is first used.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class WorkoutRulesTests
    {
        [Fact]
        public void AnImportedWorkoutIsReadWithItsStepsAndTextsAndMissingListsAreEmpty()
        {
            var json = (IDictionary<string, object>)fastJSON.JSON.Parse("{\"id\": 7, \"name\": \"Stairs\", \"type\": 0, \"certification\": 2, "
                + "\"author_id\": \"1\", \"is_favourite\": 1, \"duration\": 900, \"if\": 0.97, "
                + "\"intervals\": [{\"id\": 1, \"duration\": 300, \"primary_value\": 150, \"secondary_value\": 90}], "
                + "\"instructions\": [{\"time\": 60, \"duration\": 10, \"text\": \"Up\"}]}");

            WorkoutData workout = WorkoutDataFactory.ParseWorkout(json);

            Assert.Equal((WorkoutType.Power, WorkoutCertification.Verified, 1, true), (workout.Type, workout.Certification, workout.AuthorUserId, workout.IsFavourite));
            Assert.Equal((300f, 150f, 90f), (workout.Intervals[0].Duration, workout.Intervals[0].PrimaryValue, workout.Intervals[0].SecondaryValue));
            Assert.Equal((60f, 10f, "Up"), (workout.Instructions[0].Time, workout.Instructions[0].Duration, workout.Instructions[0].Text));
            Assert.Equal(0.97f, workout.If);

            WorkoutData bare = WorkoutDataFactory.ParseWorkout(new Dictionary<string, object> { ["id"] = 8L });
            Assert.Empty(bare.Intervals);
            Assert.Empty(bare.Instructions);
        }

        /// <summary>
        /// The FTP test's 20 minutes are at 105 % of the target FTP; its duration leaves out the
        /// 10-minute cool-down and its TSS is the sum of the steps' hours * IF^2 * 100.
        /// </summary>
        [Fact]
        public void TheFtpTestIsBuiltInWattsForTheTargetFtp()
        {
            WorkoutData test = WorkoutManager.CreateFtpTest(WorkoutManager.FtpTestWorkoutId, 200);

            Assert.Equal(210f, test.Intervals.Single(i => i.Duration == 1200).PrimaryValue);
            Assert.Equal(46 * 60f, test.Duration);
            Assert.Equal(57f, test.Tss);
            Assert.Null(WorkoutManager.CreateFtpTest(301, 200));
        }
    }
}
