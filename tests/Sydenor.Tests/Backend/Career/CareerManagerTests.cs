/*
 * Checks CareerManager's figures for the signed-in test account against the fake server's fixed
 * career data, and the points formula in CareerHelper. MandatoryDataInit must succeed before the
 * getters can answer. The histogram is fetched separately, before the percentile and the level
 * distribution are read.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.CareerInfo;
using Xunit;

namespace Sydenor.Tests.Backend.Career
{
    [Collection(ServerCollection.Name)]
    public class CareerManagerTests
    {
        public CareerManagerTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        [Fact]
        public async Task CareerShowsLevelProgressPercentileHistoryAchievementsAndThePointsOfARide()
        {
            SimpleContainer container = TestBackend.Start();
            await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var career = container.GetInstance<CareerManager>();

            Assert.True(await career.MandatoryDataInit(CancellationToken.None));
            CareerInfoData info = career.GetCareerInfo();
            Assert.Equal(1800, info.SydenorPointsOverall);
            Assert.Equal(6, career.GetCareerLevels().Count);
            Assert.Equal("level3", career.GetCurrentLevel().Id);
            Assert.Equal("mainlevel1", career.GetCurrentMainLevel().Id);
            Assert.Equal("level4", career.GetNextLevel().Id);
            Assert.Equal("mainlevel2", career.GetNextMainLevel().Id);
            // The progress ratio is compared to four decimal places, since it is a float.
            Assert.Equal(600f / 1300f, career.GetCurrentProgress(), 4);

            // Percentile and distribution come from the histogram, so it must be fetched before
            // the two asserts below.
            await career.GetFreshCareerHistogramAsync();
            Assert.Equal(47, career.GetCurrentLevelPercentile());
            Assert.Equal(new[] { 410f, 260f, 150f, 90f, 50f, 40f }, career.GetCareerLevelsDistribution());

            var level3 = career.GetLevelHistory("level3");
            Assert.Equal(new DateTime(2024, 5, 2, 19, 15, 0, DateTimeKind.Utc), level3.ReachedAt.ToUniversalTime());
            // A level's duration is expected as a TimeSpan of 43 days, 1 hour and 15 minutes.
            Assert.Equal(new TimeSpan(43, 1, 15, 0), level3.Duration);
            // The next main level has not been reached, so it has no history and the lookup
            // returns null.
            Assert.Null(career.GetLevelHistory("mainlevel2"));

            var achievements = career.GetCareerAchievements();
            // Only completed achievements pass the filter, and they keep the order the manager
            // lists them in.
            Assert.Equal(new[] { "first-ride", "distance-100km" }, achievements.Where(a => a.IsCompleted()).Select(a => a.Id));
            var next = career.GetNextAchievement(achievements.Single(a => a.Id == "distance-100km"));
            Assert.True(next.IsInProgress());
            // GetNextAchievement gives the follower of the completed distance achievement, which
            // is partly done at 0.364.
            Assert.Equal(0.364, next.GetProgress(), 3);

            // An hour at 200 W peaking at 90 % of the career FTP: intensity 1.07.
            double points = CareerHelper.CalculateSydenorPoints(200, 0.9 * info.CareerFtp, 3600, info.CareerFtp, true, info.SydenorPointsCoefficient, out double intensity);
            Assert.Equal(1.07, intensity, 6);
            Assert.Equal(385.2, points, 6);
        }
    }
}
