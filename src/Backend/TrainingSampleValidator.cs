/*
 * Checks training samples against attribute ranges and an age limit. Min and Max give bounds for
 * five attributes and unbounded doubles for all others. IsValid needs a non-null sample whose
 * value is not NaN and lies within those bounds, and whose timestamp is younger than the allowed
 * span. The span defaults to 5 seconds, measured against the given time or Clock.Now.
 */
using System;
using PeldaRia.Maths;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend
{
    public static class TrainingSampleValidator
    {
        public static readonly TimeSpan DefaultSampleValidTimeSpan = TimeSpan.FromSeconds(5);

        public static double Max(this SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Cadence: return 300;
                case SydenorAttribute.Speed: return 50;
                case SydenorAttribute.Power: return 6144;
                case SydenorAttribute.HeartRate: return 250;
                case SydenorAttribute.PowerBalance: return 100;
                // An attribute not listed has no upper limit.
                default: return double.MaxValue;
            }
        }

        public static double Min(this SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Cadence: return 0;
                case SydenorAttribute.Speed: return 0;
                case SydenorAttribute.Power: return 0;
                case SydenorAttribute.HeartRate: return 0;
                case SydenorAttribute.PowerBalance: return 0;
                default: return double.MinValue;
            }
        }

        public static bool IsValid(this TrainingSample value, TimeSpan currentTime) =>
            value.IsValid(currentTime, DefaultSampleValidTimeSpan);

        public static bool IsValid(this TrainingSample value) => IsValid(value, Clock.Now, DefaultSampleValidTimeSpan);

        /// <summary>
        /// Example: with currentTime at 12 s and a sample at 8 s, the age is 4 s, below 5 s, so the
        /// sample is valid. A sample at 7 s is exactly 5 s old and fails, because the comparison is
        /// strict.
        /// </summary>
        public static bool IsValid(this TrainingSample value, TimeSpan currentTime, TimeSpan validTimeSpan) =>
            value != null &&
            !double.IsNaN(value.Value) &&
            value.Value.InBounds(value.Type.Min(), value.Type.Max()) &&
            (currentTime - value.Timestamp < validTimeSpan);
    }
}
