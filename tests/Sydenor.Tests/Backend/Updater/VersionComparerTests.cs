/*
 * Checks that version strings compare part by part, numerically where a part parses (1.10 beats
 * 1.9) and by text otherwise (beta beats alpha), and that 2.1 ties 2.1.0 only when the third
 * argument is false.
 */
using Sydenor.Backend.Updater;
using Xunit;

namespace Sydenor.Tests.Backend.Updater
{
    public class VersionComparerTests
    {
        [Theory]
        [InlineData("1.10", "1.9", 1)]
        [InlineData("2.0.1", "2.0.1", 0)]
        [InlineData("1.0-beta", "1.0-alpha", 1)]
        public void ComparesPartsNumericallyWhereTheyParseAndOrdinallyOtherwise(string left, string right, int expected)
        {
            // Only the sign of Compare is fixed, so Math.Sign maps any positive or negative result
            // to 1 or -1 before comparing.
            Assert.Equal(expected, System.Math.Sign(VersionComparer.Compare(left, right)));
        }

        [Fact]
        public void LongerVersionWinsOnlyWhenAllPartsAreForced()
        {
            Assert.Equal(0, VersionComparer.Compare("2.1", "2.1.0", false));
            Assert.True(VersionComparer.Compare("2.1", "2.1.0") < 0);
        }
    }
}
