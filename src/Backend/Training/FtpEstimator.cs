/*
 * Estimates a rider's FTP from a peak power reading by piecewise-linear lookup in paired tables:
 * for each time span, an ascending list of sample values, plus one list of estimates that uses the
 * same indices. The static constructor fills built-in male and female tables, and
 * CreateDefaultEstimator wraps one of these sets. EstimateFtp finds the bracketing pair by binary
 * search and interpolates between the matching estimates. It then subtracts a per-span error
 * fraction and clamps the result to the allowed range.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Maths;
using PeldaRia.Utils;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training
{
    public class FtpEstimator
    {
        static FtpEstimator()
        {
            DefaultExpectedError = new Dictionary<ValuesBufferStatsTimeSpan, double>
            {
                {ValuesBufferStatsTimeSpan.TimeSpan1Minute, 0.12},
                {ValuesBufferStatsTimeSpan.TimeSpan5Minutes, 0.05},
                {ValuesBufferStatsTimeSpan.TimeSpan20Minutes, 0}
            };

            // Field initializers run before a static constructor body, so mSamples and wSamples
            // already exist here. Each sample list must stay ascending for BinarySearch and match
            // its estimate list in length: 13 entries for male, 11 for female.
            mSamples.Add(
                ValuesBufferStatsTimeSpan.TimeSpan1Minute,
                new List<double> {323, 354, 403, 437, 464, 491, 522, 548, 582, 627, 666, 722, 759});
            mSamples.Add(
                ValuesBufferStatsTimeSpan.TimeSpan5Minutes,
                new List<double> {239, 261, 287, 306, 322, 339, 354, 370, 389, 416, 444, 470, 502});
            mSamples.Add(
                ValuesBufferStatsTimeSpan.TimeSpan20Minutes,
                new List<double> {202, 222, 244, 260, 274, 286, 298, 312, 329, 349, 375, 398, 432});

            mEstimate = new List<double> {192, 211, 232, 247, 260, 272, 283, 296, 313, 332, 356, 378, 410};

            wSamples.Add(
                ValuesBufferStatsTimeSpan.TimeSpan1Minute,
                new List<double> {213, 240, 276, 296, 323, 352, 372, 395, 432, 455, 477});
            wSamples.Add(
                ValuesBufferStatsTimeSpan.TimeSpan5Minutes,
                new List<double> {169, 187, 212, 223, 237, 256, 270, 290, 307, 324, 339});
            wSamples.Add(
                ValuesBufferStatsTimeSpan.TimeSpan20Minutes,
                new List<double> {151, 168, 183, 199, 208, 223, 238, 251, 263, 278, 306});

            wEstimate = new List<double> {143, 160, 174, 189, 198, 212, 226, 238, 250, 264, 291};
        }

        /// <summary>
        /// The new estimator gets the shared static tables themselves, so no caller may modify
        /// them. Any gender other than Male or Female gets null, which callers must handle.
        /// </summary>
        public static FtpEstimator CreateDefaultEstimator(UserGender gender)
        {
            switch (gender)
            {
                case UserGender.Male:
                    return new FtpEstimator(mSamples, mEstimate, MaxEstimatedFtpValueMale);

                case UserGender.Female:
                    return new FtpEstimator(wSamples, wEstimate, MaxEstimatedFtpValueFemale);

                default:
                    return null;
            }
        }

        private static readonly Dictionary<ValuesBufferStatsTimeSpan, List<double>> mSamples =
            new Dictionary<ValuesBufferStatsTimeSpan, List<double>>();

        private static readonly Dictionary<ValuesBufferStatsTimeSpan, List<double>> wSamples =
            new Dictionary<ValuesBufferStatsTimeSpan, List<double>>();

        private static readonly List<double> mEstimate;
        private static readonly List<double> wEstimate;

        private static readonly Dictionary<ValuesBufferStatsTimeSpan, double> DefaultExpectedError;

        private readonly Dictionary<ValuesBufferStatsTimeSpan, List<double>> ppSamples;
        private readonly Dictionary<ValuesBufferStatsTimeSpan, double> eeError;
        private readonly List<double> ftpEstimate;

        public FtpEstimator(Dictionary<ValuesBufferStatsTimeSpan, List<double>> samples, List<double> estimates,
            double maxAllowedFtp, Dictionary<ValuesBufferStatsTimeSpan, double> expectedError = null)
        {
            // Stores references as given; the estimates list must have one entry per sample in
            // every span.
            ppSamples = samples;
            ftpEstimate = estimates;
            // A null expectedError falls back to the static defaults: 12% off for 1-minute values,
            // 5% for 5-minute values and nothing for 20-minute values.
            eeError = expectedError ?? DefaultExpectedError;
            MaxAllowedFtp = maxAllowedFtp;
        }

        /// <summary>
        /// Lists only the spans that have sample tables; EstimateFtp returns NaN for any other
        /// span.
        /// </summary>
        public IEnumerable<ValuesBufferStatsTimeSpan> SupportedPeakPowerForEstimate => ppSamples.Keys;

        public double MaxAllowedFtp { get; }
        public double MinAllowedFtp => MinAllowedFtpValue;

        public double EstimateFtp(ValuesBufferStatsTimeSpan ppType, double value)
        {
            // An unknown time span or a NaN reading yields NaN rather than an exception.
            if (!ppSamples.ContainsKey(ppType) || double.IsNaN(value))
                return double.NaN;

            var samples = ppSamples[ppType];
            // List.BinarySearch returns the index of a match, or the bitwise complement of the
            // index of the first larger element.
            var index = samples.BinarySearch(value);

            double result;

            if (index < 0)
            {
                // ~index - 1 is the sample just below the value, and clamping to [0, Count - 2]
                // keeps a valid pair at both ends. For example, a male 1-minute value of 300
                // (below 323) uses segment 0, and 800 (above 759) uses segment 11.
                index = VTMath.Clamp(~index - 1, 0, samples.Count - 2);

                var x0 = samples[index];
                var x1 = samples[index + 1];
                var x = VTMath.InverseLerp(x0, x1, value);

                var y0 = ftpEstimate[index];
                var y1 = ftpEstimate[index + 1];

                result = VTMath.Lerp(y0, y1, x);
            }
            else
            {
                // An exact hit needs no interpolation: a male 1-minute value of 403 is at index 2
                // and gives 232 before the error step.
                result = ftpEstimate[index];
            }

            // Reduces the result by the span's error fraction. In the 403 example, 232 - 0.12 ×
            // 232 = 204.16. Spans missing from the error map are not reduced.
            result -= eeError.GetValueOrDefault(ppType, 0) * result;

            // The lower bound is always 50. The upper bound is the one the constructor was given,
            // which is 500 or 400 for the defaults.
            return VTMath.Clamp(result, MinAllowedFtpValue, MaxAllowedFtp);
        }

        private const double MinAllowedFtpValue = 50;
        public const double MaxEstimatedFtpValueMale = 500;
        public const double MaxEstimatedFtpValueFemale = 400;
    }
}
