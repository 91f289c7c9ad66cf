/*
 * Checks that the unit helpers turn metric base values into display strings for both unit systems.
 */
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Xunit;

namespace Sydenor.Tests.Utils
{
    public class UnitsTests
    {
        [Fact]
        public void FormatsSpeedDistanceWeightAndTimeInMetricAndImperial()
        {
            // 10 m/s × 3.6 gives 36.0 km/h; in mph it is about 22.37, shown as 22.4.
            Assert.Equal("36.0 km/h", Sydenor.Utils.Units.FormatSpeed(10, UnitSystem.Metric));
            Assert.Equal("22.4 mph", Sydenor.Utils.Units.FormatSpeed(10, UnitSystem.English));
            // 999 m prints as whole metres, while 1500 m becomes 1.50 km.
            Assert.Equal("999 m", Sydenor.Utils.Units.FormatDistance(999, UnitSystem.Metric));
            Assert.Equal("1.50 km", Sydenor.Utils.Units.FormatDistance(1500, UnitSystem.Metric));
            Assert.Equal("984 ft", Sydenor.Utils.Units.FormatDistance(300, UnitSystem.English));
            Assert.Equal("0.31 mi", Sydenor.Utils.Units.FormatDistance(500, UnitSystem.English));
            Assert.Equal("75 kg", Sydenor.Utils.Units.FormatWeight(75, UnitSystem.Metric));
            Assert.Equal("165.3 lb", Sydenor.Utils.Units.FormatWeight(75, UnitSystem.English));
            // 3725.9 s shows as 1:02:05, so the fraction is dropped, not rounded.
            Assert.Equal("1:02:05", TimeFormatter.Format(3725.9, TimeFormat.Style3));
            // An undefined unit system yields null.
            Assert.Null(Sydenor.Utils.Units.FormatSpeedParts(10, (UnitSystem)99));
        }
    }
}
