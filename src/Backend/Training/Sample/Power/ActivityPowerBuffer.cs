using System;
using System.Linq;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training.Sample.Power
{
    /// <summary>
    /// The power series of a ride, with the peak powers over every stats time span, the
    /// normalized power (fourth-power mean of the 30 s moving average) and the work done.
    /// </summary>
    public class ActivityPowerBuffer : ActivityValuesBuffer
    {
        private const int NormalizedPowerWindow = 30;

        private readonly RollingMovingAverage normalizedPowerWindow = new RollingMovingAverage(NormalizedPowerWindow);
        private double fourthPowerSum;
        private int fourthPowerCount;

        public ActivityPowerBuffer(int offset)
            : base(offset, Enum.GetValues(typeof(ValuesBufferStatsTimeSpan)).Cast<ValuesBufferStatsTimeSpan>(), false)
        {
        }

        /// <summary>
        /// NaN until 30 s of power were recorded.
        /// </summary>
        public double NormalizedPower => fourthPowerCount > 0 ? Math.Pow(fourthPowerSum / fourthPowerCount, 0.25) : double.NaN;

        /// <summary>
        /// Joules: each 1 Hz sample is the work of one second.
        /// </summary>
        public double Work => Sum;

        public double GetPeakPower(ValuesBufferStatsTimeSpan timeSpan) => GetPeak(timeSpan.DurationInSeconds());

        public override void Add(double value)
        {
            base.Add(value);

            if (double.IsNaN(value))
            {
                return;
            }

            normalizedPowerWindow.Push(value);
            if (normalizedPowerWindow.Buffer.Count == NormalizedPowerWindow)
            {
                fourthPowerSum += Math.Pow(normalizedPowerWindow.Value, 4);
                fourthPowerCount++;
            }
        }

        public override void ResetMovingAverageStats(Func<int, bool> filter)
        {
            base.ResetMovingAverageStats(filter);

            if (filter(NormalizedPowerWindow))
            {
                normalizedPowerWindow.Clear();
            }
        }
    }
}
