/*
 * Formats the signed gap between a time and a competitor's time. For example, 95 against 100 gives
 * a difference of −5, so overcome is true and the result is "-" followed by the formatted 5. If
 * either value is NaN, the result is null and overcome is false.
 */
using System;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Training.LiveSegment
{
  public class LiveSegmentResultHelper
  {
    /// <summary>
    /// Time Difference is calculated as follows:
    /// inputTime - competitorTime.
    /// </summary>
    public static string GetDifferenceTime(double time, double competitorTime, TimeFormat timeFormat, out bool overcome)
    {
      if (double.IsNaN(competitorTime) || double.IsNaN(time))
      {
        overcome = false;
        return null;
      }

      var difference = time - competitorTime;
      var formattedDifference = TimeFormatter.Format(Math.Abs(difference), timeFormat);
      overcome = difference < 0;

      return overcome ? $"-{formattedDifference}" : $"+{formattedDifference}";
    }
  }
}
