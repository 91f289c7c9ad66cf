using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training.Sample
{
    /// <summary>
    /// The 1 Hz series of one attribute of an activity: sample i is the value at the end of second
    /// i + 1. Keeps the average and maximum of the valid samples and, for each time span it was
    /// given, the moving average over that many last samples and its peak. NaN samples are kept in
    /// the series but are not valid; with ignoreZeros, zeros are not valid either (cadence while
    /// coasting).
    /// </summary>
    public class ActivityValuesBuffer
    {
        private readonly List<double> samples = new List<double>();
        private readonly bool ignoreZeros;
        private readonly Dictionary<int, RollingMovingAverage> movingAverages = new Dictionary<int, RollingMovingAverage>();
        private readonly Dictionary<int, double> peaks = new Dictionary<int, double>();

        private double validSum;

        /// <param name="offset">Leading NaN samples, so a buffer added during a training lines up
        /// with the ones that started with it.</param>
        /// <param name="statsTimeSpans">Moving-average windows to keep; null for none.</param>
        /// <param name="ignoreZeros">Zeros do not count as valid samples.</param>
        public ActivityValuesBuffer(int offset, IEnumerable<ValuesBufferStatsTimeSpan> statsTimeSpans, bool ignoreZeros)
        {
            this.ignoreZeros = ignoreZeros;

            for (var i = 0; i < offset; i++)
            {
                samples.Add(double.NaN);
            }

            if (statsTimeSpans != null)
            {
                foreach (var timeSpan in statsTimeSpans)
                {
                    var seconds = timeSpan.DurationInSeconds();
                    movingAverages[seconds] = new RollingMovingAverage(seconds);
                    peaks[seconds] = double.NaN;
                }
            }
        }

        public IReadOnlyList<double> Samples => samples;

        public int Count => samples.Count;

        public int ValidCount { get; private set; }

        /// <summary>
        /// Sum of the non-NaN samples.
        /// </summary>
        public double Sum { get; private set; }

        /// <summary>
        /// NaN while there is no valid sample.
        /// </summary>
        public double Average => ValidCount > 0 ? validSum / ValidCount : double.NaN;

        public double Maximum { get; private set; } = double.NaN;

        public virtual void Add(double value)
        {
            samples.Add(value);

            if (double.IsNaN(value))
            {
                return;
            }

            Sum += value;

            if (!ignoreZeros || value != 0)
            {
                ValidCount++;
                validSum += value;
                if (double.IsNaN(Maximum) || value > Maximum)
                {
                    Maximum = value;
                }
            }

            foreach (var pair in movingAverages)
            {
                var window = pair.Value;
                window.Push(value);
                // A peak needs a full window, so a short ride gives no peak for a long span.
                if (window.Buffer.Count == window.Size && (double.IsNaN(peaks[pair.Key]) || window.Value > peaks[pair.Key]))
                {
                    peaks[pair.Key] = window.Value;
                }
            }
        }

        /// <summary>
        /// Average of the last seconds samples; NaN for a window the buffer does not keep or that
        /// is not full yet.
        /// </summary>
        public double GetMovingAverage(int seconds)
        {
            if (!movingAverages.TryGetValue(seconds, out var window) || window.Buffer.Count < window.Size)
            {
                return double.NaN;
            }

            return window.Value;
        }

        /// <summary>
        /// Highest full-window moving average so far; NaN when there was none.
        /// </summary>
        public double GetPeak(int seconds)
        {
            return peaks.TryGetValue(seconds, out var peak) ? peak : double.NaN;
        }

        /// <summary>
        /// Empties the moving-average windows whose length in seconds the filter accepts, e.g.
        /// after a pause that would distort them. Peaks stay.
        /// </summary>
        public virtual void ResetMovingAverageStats(Func<int, bool> filter)
        {
            foreach (var pair in movingAverages.Where(pair => filter(pair.Key)))
            {
                pair.Value.Clear();
            }
        }

        /// <summary>
        /// Value of a 1 Hz series at a time in seconds, index 0 being time 0, interpolated between
        /// neighbouring samples and held at both ends. NaN for an empty series.
        /// </summary>
        public static double GetValue(IList<double> samples, double time)
        {
            if (samples == null || samples.Count == 0 || double.IsNaN(time))
            {
                return double.NaN;
            }

            if (time <= 0)
            {
                return samples[0];
            }

            var last = samples.Count - 1;
            if (time >= last)
            {
                return samples[last];
            }

            var index = (int)time;
            return VTMath.Lerp(samples[index], samples[index + 1], time - index);
        }
    }
}
