/*
 * Format turns seconds into clock text. It floors the magnitude into tenths, splits those into
 * seconds, minutes and hours, then lets the chosen style pick which parts to print and how to pad
 * them. The sign is prepended last. Join always uses the invariant culture, so the output does not
 * change with the device locale.
 */
using System;
using System.Globalization;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Formats durations given in seconds. Parts are truncated, not rounded, as on a running
    /// clock: 59.9 s prints as "0:59". A negative duration gets a leading "-"; NaN or infinity
    /// prints "--:--".
    /// </summary>
    public static class TimeFormatter
    {
        private const string Invalid = "--:--";

        // Absorbs floating-point error, so 5.5 min * 60 does not print as 5:29.
        private const double Epsilon = 1e-6;

        public static string Format(double seconds, TimeFormat format)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds))
            {
                return Invalid;
            }

            // Working in tenths keeps the digit Style13 prints. For example, 3725.96 s gives 37259
            // tenths, which is 3725 whole seconds: 1 h, 2 min, 5 s.
            long tenths = (long)Math.Floor(Math.Abs(seconds) * 10 + Epsilon);
            // A negative value that floors to zero tenths, such as -0.04, prints with no minus
            // sign.
            bool negative = seconds < 0 && tenths > 0;

            long total = tenths / 10;
            long s = total % 60;
            // Minutes wrap at 60. Hours never wrap, except in Style14, which splits off days.
            long m = total / 60 % 60;
            long h = total / 3600;

            string sign = negative ? "-" : "";
            string text;

            switch (format)
            {
                case TimeFormat.Style1:
                    text = Join("{0:00}:{1:00}:{2:00}", h, m, s);
                    break;

                case TimeFormat.Style3:
                case TimeFormat.Style4:
                    // Hours appear only when nonzero: 125 s gives "2:05" and 3725 s gives
                    // "1:02:05".
                    text = h > 0 ? Join("{0}:{1:00}:{2:00}", h, m, s) : Join("{0}:{1:00}", m, s);
                    break;

                case TimeFormat.Style6:
                    text = Join("{0:00}:{1:00}", h, m);
                    break;

                case TimeFormat.Style12:
                    // Style12 always shows a sign, with "+" for zero and positive durations.
                    sign = negative ? "-" : "+";
                    text = h > 0 ? Join("{0}:{1:00}:{2:00}", h, m, s) : Join("{0:00}:{1:00}", m, s);
                    break;

                case TimeFormat.Style13:
                    text = (h > 0 ? Join("{0}:{1:00}:{2:00}", h, m, s) : Join("{0}:{1:00}", m, s))
                           + Join(".{0}", tenths % 10);
                    break;

                case TimeFormat.Style14:
                    // 24 hours or more become days: 90000 s is 25 h, giving "1d 01:00:00".
                    long d = h / 24;
                    text = d > 0
                        ? Join("{0}d {1:00}:{2:00}:{3:00}", d, h % 24, m, s)
                        : Join("{0:00}:{1:00}:{2:00}", h, m, s);
                    break;

                case TimeFormat.Style16:
                    text = h > 0 ? Join("{0:00}:{1:00}:{2:00}", h, m, s) : Join("{0:00}:{1:00}", m, s);
                    break;

                case TimeFormat.FORMAT_SECONDS:
                    // Prints the whole seconds without wrapping, so 3725.96 gives "3725s".
                    text = Join("{0}s", total);
                    break;

                default:
                    // Any style without a case above throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }

            return sign + text;
        }

        private static string Join(string pattern, params object[] parts)
        {
            return string.Format(CultureInfo.InvariantCulture, pattern, parts);
        }
    }
}
