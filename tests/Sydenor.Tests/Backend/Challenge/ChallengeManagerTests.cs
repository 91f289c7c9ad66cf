/*
 * Checks that challenges are listed and can be joined, then tests a trial challenge's rule for
 * route tasks. Such a task counts only when the distance ridden reaches the route's length. The
 * trial challenge loads in the background, so Until polls for it. RiddenRoute supplies the
 * analytics data of a finished ride for each attempt.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Model;
using Xunit;

namespace Sydenor.Tests.Backend.Challenge
{
    [Collection(ServerCollection.Name)]
    public class ChallengeManagerTests
    {
        private readonly ServerFixture server;

        public ChallengeManagerTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        [Fact]
        public async Task ChallengesAreListedAndJoinedAndATrialTaskCountsOnlyWhenRiddenToTheEnd()
        {
            SimpleContainer container = TestBackend.Start();
            var user = await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var challenges = container.GetInstance<IChallengeManager>();

            var listed = await challenges.GetFreshChallengesAsync();
            // Listed challenges come back in server order, the running one before the upcoming
            // one.
            Assert.Equal(new[] { ChallengeStatus.Actual, ChallengeStatus.Upcoming }, listed.Select(c => c.Status));
            Assert.False(listed[0].IsSigned);
            // Registering takes effect on the server; a fresh list is fetched to see IsSigned
            // change.
            await challenges.Register(201);
            Assert.True((await challenges.GetFreshChallengesAsync()).Single(c => c.Id == 201).IsSigned);

            var trial = container.GetInstance<ITrialChallengeManager>();
            // GetTrialChallenge returns null until the background load finishes, hence the
            // polling.
            TrialChallengeData challenge = await Until(() => trial.GetTrialChallenge());
            Assert.Equal(new[] { "first-workout", "ride-river-loop", "time-trial" }, challenge.Tasks.Select(t => t.Id));
            Assert.Equal(TrialChallengeTaskType.RideRoute, challenge.Tasks[1].TaskType);
            TrialChallengeTaskData ride = challenge.Tasks[1];

            // Both attempts use one session, and each is started again before its ride is
            // finished.
            var session = Guid.NewGuid();
            trial.StartTrialChallengeTask(ride, session);
            // 3990 m of the 4000 m route falls short, so the task stays open; exactly 4000 m below
            // completes it.
            await trial.FinishChallengeTaskActivity(new RiddenRoute(3990), session);
            Assert.False(trial.IsTaskCompleted(ride));
            trial.StartTrialChallengeTask(ride, session);
            await trial.FinishChallengeTaskActivity(new RiddenRoute(4000), session);
            // Completion is read from a fresh GetTrialChallenge call, not from the task object
            // held in ride.
            Assert.True(trial.GetTrialChallenge().Tasks[1].IsCompleted);
            // The server must have recorded the completed task under the user's id, read under the
            // data lock.
            lock (server.Host.Data.Sync)
            {
                Assert.Equal("ride-river-loop", (string)server.Host.Data.TrialChallenge["completed"][user.Id.ToString()][0]);
            }
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 s, reads the value once more, and throws TimeoutException
        /// if it is still null; the class constraint makes null mean "not yet".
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

        /// <summary>
        /// A ride of the 4 km River Loop that ended at the given distance.
        /// </summary>
        private sealed class RiddenRoute : IAnalyticTraining
        {
            private readonly double distance;

            public RiddenRoute(double distance)
            {
                this.distance = distance;
            }

            public MainTrainingActivityAnalyticsData GetAnalyticsData()
            {
                // The route id and 4000 m length are fixed and only the distance varies; each call
                // gets a new activity id, so every attempt is a separate activity.
                return new MainTrainingActivityAnalyticsData { TrainingType = AnalyticTrainingType.Training, RouteId = 11, RouteLength = 4000, Distance = distance, AnalyticActivityId = Guid.NewGuid() };
            }
        }
    }
}
