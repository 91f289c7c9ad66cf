using PeldaRia.Utils.Units;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Whole training stress scores: 84.6 gives "85" (Style1) or "85 TSS" (Style2).
    /// </summary>
    public static class TssFormatter
    {
        private static readonly UnitFormatter Formatter = new UnitFormatter(Unit.Tss, 0);

        public static string Format(double tss, UnitFormat format)
        {
            return format == UnitFormat.Style1 ? Formatter.FormatValue(tss) : Formatter.Format(tss);
        }
    }
}
