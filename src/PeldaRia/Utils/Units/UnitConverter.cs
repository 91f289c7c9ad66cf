/*
 * Each public method looks up both units' sizes in its quantity's private table and passes them to
 * Convert. Convert scales the value by the from size over the to size, so any two units in one
 * table convert in one step, both ways. The lookup of from runs before that of to, so an invalid
 * from unit throws first. The methods extend double, so they read as value.ConvertLength(from,
 * to).
 */
using System;

namespace PeldaRia.Utils.Units
{
    /// <summary>
    /// Converts values between units of one quantity. Each unit is mapped to its size in the
    /// quantity's base unit (metre, kilogram, metre per second, ...), so a value is multiplied by
    /// the size of its unit and divided by the size of the target unit. A unit of another quantity
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public static class UnitConverter
    {
        public static double ConvertLength(this double value, Unit from, Unit to)
        {
            return Convert(value, MetersIn(from), MetersIn(to));
        }

        public static double ConvertMass(this double value, Unit from, Unit to)
        {
            return Convert(value, KilogramsIn(from), KilogramsIn(to));
        }

        public static double ConvertSpeed(this double value, Unit from, Unit to)
        {
            return Convert(value, MetersPerSecondIn(from), MetersPerSecondIn(to));
        }

        /// <summary>
        /// Pace is time per distance: 5 min/km is about 8:03 min/mi.
        /// </summary>
        public static double ConvertPace(this double value, Unit from, Unit to)
        {
            // Sizes are seconds per metre per unit of pace: 1 min/km is 0.06 and 1 min/mi is about
            // 0.03728. So 5 min/km gives 0.3 / 0.03728 ≈ 8.05 min/mi.
            return Convert(value, SecondsPerMeterIn(from), SecondsPerMeterIn(to));
        }

        public static double ConvertTime(this double value, Unit from, Unit to)
        {
            return Convert(value, SecondsIn(from), SecondsIn(to));
        }

        public static double ConvertEnergy(this double value, Unit from, Unit to)
        {
            return Convert(value, JoulesIn(from), JoulesIn(to));
        }

        /// <summary>
        /// Binary multiples: a kilobyte is 1024 bytes.
        /// </summary>
        public static double ConvertInformation(this double value, Unit from, Unit to)
        {
            return Convert(value, BytesIn(from), BytesIn(to));
        }

        private static double Convert(double value, double fromSize, double toSize)
        {
            // Equal sizes return the value unchanged, which covers from == to without rounding.
            // Otherwise, 3 Mile to Kilometer is 3 * 1609.344 / 1000 = 4.828032.
            return fromSize == toSize ? value : value * fromSize / toSize;
        }

        private static double MetersIn(Unit unit)
        {
            switch (unit)
            {
                case Unit.Centimeter: return 0.01;
                case Unit.Meter: return 1.0;
                case Unit.Kilometer: return 1000.0;
                case Unit.Inch: return 0.0254;
                case Unit.Feet: return 0.3048;
                // Inch, foot and mile use their exact international lengths in metres.
                case Unit.Mile: return 1609.344;
                // The exception carries the rejected unit and names the quantity expected.
                default: throw new ArgumentOutOfRangeException(nameof(unit), unit, "Not a length unit");
            }
        }

        private static double KilogramsIn(Unit unit)
        {
            switch (unit)
            {
                case Unit.Kilogram: return 1.0;
                // The exact international pound in kilograms.
                case Unit.Pound: return 0.45359237;
                default: throw new ArgumentOutOfRangeException(nameof(unit), unit, "Not a mass unit");
            }
        }

        private static double MetersPerSecondIn(Unit unit)
        {
            switch (unit)
            {
                case Unit.MetersPerSecond: return 1.0;
                // 1 km/h is 1000/3600 ≈ 0.2778 m/s, so 36 km/h converts to 10 m/s.
                case Unit.KilometersPerHour: return 1000.0 / 3600.0;
                case Unit.MilesPerHour: return 1609.344 / 3600.0;
                default: throw new ArgumentOutOfRangeException(nameof(unit), unit, "Not a speed unit");
            }
        }

        private static double SecondsPerMeterIn(Unit unit)
        {
            switch (unit)
            {
                case Unit.MinutesPerKilometer: return 60.0 / 1000.0;
                case Unit.MinutesPerMile: return 60.0 / 1609.344;
                default: throw new ArgumentOutOfRangeException(nameof(unit), unit, "Not a pace unit");
            }
        }

        private static double SecondsIn(Unit unit)
        {
            switch (unit)
            {
                case Unit.Second: return 1.0;
                // 2.5 Minute to Second is 2.5 * 60 / 1 = 150.
                case Unit.Minute: return 60.0;
                default: throw new ArgumentOutOfRangeException(nameof(unit), unit, "Not a time unit");
            }
        }

        private static double JoulesIn(Unit unit)
        {
            switch (unit)
            {
                case Unit.Joule: return 1.0;
                case Unit.Kilojoule: return 1000.0;
                default: throw new ArgumentOutOfRangeException(nameof(unit), unit, "Not an energy unit");
            }
        }

        private static double BytesIn(Unit unit)
        {
            switch (unit)
            {
                case Unit.Byte: return 1.0;
                case Unit.Kilobyte: return 1024.0;
                // 1 MB is 1,048,576 bytes, so 1.5 GB gives 1.5 * 1073741824 / 1048576 = 1536 MB.
                case Unit.Megabyte: return 1024.0 * 1024.0;
                case Unit.Gigabyte: return 1024.0 * 1024.0 * 1024.0;
                default: throw new ArgumentOutOfRangeException(nameof(unit), unit, "Not an information unit");
            }
        }
    }
}
