/*
 * Formats a percentage with one shared zero-decimal UnitFormatter for Unit.Percent. It picks the
 * bare number for Style1 and the number with its unit for any other style.
 */
using PeldaRia.Utils.Units;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Whole percents: 85.4 gives "85" (Style1) or "85%" (Style2).
    /// </summary>
    public static class PercentFormatter
    {
        private static readonly UnitFormatter Formatter = new UnitFormatter(Unit.Percent, 0);

        public static string Format(double percent, UnitFormat format)
        {
            return format == UnitFormat.Style1 ? Formatter.FormatValue(percent) : Formatter.Format(percent);
        }
    }
}
