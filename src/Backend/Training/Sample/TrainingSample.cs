using System;
using System.Globalization;

namespace Sydenor.Backend.Training.Sample
{
    /// <summary>
    /// One measured value of an attribute, stamped with the Clock.Now at which it was taken.
    /// </summary>
    public class TrainingSample
    {
        public TrainingSample(SydenorAttribute type, double value, TimeSpan timestamp)
        {
            Type = type;
            Value = value;
            Timestamp = timestamp;
        }

        public SydenorAttribute Type { get; }

        public double Value { get; }

        public TimeSpan Timestamp { get; }

        public override string ToString() => $"{Type}: {Value.ToString(CultureInfo.InvariantCulture)} @ {Timestamp}";
    }
}
