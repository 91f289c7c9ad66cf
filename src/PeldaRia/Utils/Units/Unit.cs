/*
 * Lists units grouped by quantity. One, the percent units, Tss, power and the per-minute rates
 * belong to none of UnitConverter's conversion tables.
 */
namespace PeldaRia.Utils.Units
{
    /// <summary>
    /// Physical and display units known to UnitConverter and UnitFormatter.
    /// </summary>
    public enum Unit
    {
        One,

        Percent,
        PercentFtp,
        Tss,

        Centimeter,
        Meter,
        Kilometer,
        Inch,
        Feet,
        Mile,

        Kilogram,
        Pound,

        MetersPerSecond,
        KilometersPerHour,
        MilesPerHour,

        MinutesPerKilometer,
        MinutesPerMile,

        Second,
        Minute,

        Joule,
        Kilojoule,

        Watt,
        WattPerKg,

        BeatsPerMinute,
        RevolutionsPerMinute,
        StepsPerMinute,

        Byte,
        Kilobyte,
        Megabyte,
        Gigabyte
    }
}
