using System;
using System.Globalization;
using PeldaRia.Utils.Units;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Formats values of one unit with a set number of decimal places, rounded half away from
    /// zero and written with a dot: a Kilometer formatter with 2 places prints 1.5 as "1.50" and
    /// its parts as { "1.50", "km" }.
    /// </summary>
    public class UnitFormatter
    {
        private readonly int decimalPlaces;
        private readonly string numberFormat;

        public UnitFormatter(Unit unit, int decimalPlaces, DecimalPlacesFormat decimalPlacesFormat = DecimalPlacesFormat.Fixed)
        {
            Unit = unit;
            this.decimalPlaces = decimalPlaces;
            numberFormat = decimalPlacesFormat == DecimalPlacesFormat.Floating
                ? (decimalPlaces > 0 ? "0." + new string('#', decimalPlaces) : "0")
                : "F" + decimalPlaces;
        }

        public Unit Unit { get; }

        /// <summary>
        /// The number alone, e.g. "12.5".
        /// </summary>
        public string FormatValue(double value)
        {
            var rounded = Math.Round(value, decimalPlaces, MidpointRounding.AwayFromZero);
            if (rounded == 0)
            {
                // -0.4 rounds to -0, which would print as "-0".
                rounded = 0;
            }

            return rounded.ToString(numberFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The number and the unit label, e.g. { "12.5", "km/h" }.
        /// </summary>
        public string[] FormatParts(double value)
        {
            return new[] { FormatValue(value), FormatUnit(Unit) };
        }

        /// <summary>
        /// The number with the unit label, e.g. "12.5 km/h".
        /// </summary>
        public string Format(double value)
        {
            return Format(FormatParts(value));
        }

        /// <summary>
        /// Joins value and unit parts with a space; a percent sign follows the value directly
        /// ("85%") and an empty unit leaves the value alone. Null parts give null.
        /// </summary>
        public static string Format(string[] parts)
        {
            if (parts == null || parts.Length == 0)
            {
                return null;
            }

            var value = parts[0];
            var unit = parts.Length > 1 ? parts[1] : null;

            if (string.IsNullOrEmpty(unit))
            {
                return value;
            }

            return unit.StartsWith("%", StringComparison.Ordinal) ? value + unit : value + " " + unit;
        }

        /// <summary>
        /// The short label of a unit, e.g. "km/h".
        /// </summary>
        public static string FormatUnit(Unit unit)
        {
            switch (unit)
            {
                case Unit.One: return "";
                case Unit.Percent: return "%";
                case Unit.PercentFtp: return "% FTP";
                case Unit.Tss: return "TSS";
                case Unit.Centimeter: return "cm";
                case Unit.Meter: return "m";
                case Unit.Kilometer: return "km";
                case Unit.Inch: return "in";
                case Unit.Feet: return "ft";
                case Unit.Mile: return "mi";
                case Unit.Kilogram: return "kg";
                case Unit.Pound: return "lb";
                case Unit.MetersPerSecond: return "m/s";
                case Unit.KilometersPerHour: return "km/h";
                case Unit.MilesPerHour: return "mph";
                case Unit.MinutesPerKilometer: return "min/km";
                case Unit.MinutesPerMile: return "min/mi";
                case Unit.Second: return "s";
                case Unit.Minute: return "min";
                case Unit.Joule: return "J";
                case Unit.Kilojoule: return "kJ";
                case Unit.Watt: return "W";
                case Unit.WattPerKg: return "W/kg";
                case Unit.BeatsPerMinute: return "bpm";
                case Unit.RevolutionsPerMinute: return "rpm";
                case Unit.StepsPerMinute: return "spm";
                case Unit.Byte: return "B";
                case Unit.Kilobyte: return "KB";
                case Unit.Megabyte: return "MB";
                case Unit.Gigabyte: return "GB";
                default: return unit.ToString();
            }
        }
    }
}
