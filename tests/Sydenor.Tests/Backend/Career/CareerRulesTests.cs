using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Xunit;

namespace Sydenor.Tests.Backend.Career
{
    [Collection(ServerCollection.Name)]
    public class CareerRulesTests
    {
        public CareerRulesTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        /// <summary>
        /// Points are seconds * 0.1 * intensity * coefficient, the intensity from peak power over
        /// FTP (1.0 gives 1.15); no power gives none, an FTP under 50 W counts as
        /// intensity 1.
        /// </summary>
        [Theory]
        [InlineData(200, 300, 600, 300, true, 1, 69)]
        [InlineData(200, 300, 600, 40, true, 1, 60)]
        [InlineData(200, 300, 600, 300, false, 2, 120)]
        [InlineData(0, 300, 600, 300, true, 1, 0)]
        public void PointsOfARideFollowDurationIntensityAndCoefficient(double power, double peak, double seconds, double ftp, bool useIntensity, double coefficient, double expected)
        {
            Assert.Equal(expected, CareerHelper.CalculateSydenorPoints(power, peak, seconds, ftp, useIntensity, coefficient, out _), 6);
        }

        /// <summary>
        /// The seeded thresholds are 0, 500, 1200 (main level 1) and 2500, 4500, 7500 (main level 2).
        /// </summary>
        [Fact]
        public async Task ALevelIsReachedAtItsThresholdAndTheLastHasNoNext()
        {
            TestBackend.Start();
            var career = new CareerManager(1);
            await career.GetFreshCareerLevelsAsync();

            Assert.Equal("level1", career.GetLevelByPoints(499).Id);
            Assert.Equal("level2", career.GetLevelByPoints(500).Id);
            Assert.Null(career.GetLevelByPoints(-1));
            Assert.Equal("level4", career.GetLevelByPoints(2500, out int mainLevel, out int sublevel).Id);
            Assert.Equal((1, 0), (mainLevel, sublevel));
            Assert.Equal("level6", career.GetLevelByPoints(100000).Id);
            Assert.Null(career.GetNextLevelByPoints(7500));
        }
    }
}
