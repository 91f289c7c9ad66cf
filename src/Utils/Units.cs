using PeldaRia.Utils.Formatters;
using System;
using PeldaRia.Utils.Units;

namespace Sydenor.Utils
{
    /// <summary>
    /// Each Format* helper joins the parts from its matching Format*Parts method; the Parts methods
    /// return null for an unrecognised unit system.
    /// </summary>
    public static class Units
    {
        // Distance unit formatters

        public const string NA = "N/A";

        public static readonly UnitFormatter PercentFormatter = new UnitFormatter(Unit.Percent, 0);

        public static readonly UnitFormatter CentiMetersFormatter = new UnitFormatter(Unit.Centimeter, 0);

        public static readonly UnitFormatter MetersFormatter = new UnitFormatter(Unit.Meter, 0);

        public static readonly UnitFormatter KilometresFormatter = new UnitFormatter(Unit.Kilometer, 2);

        // Bound in meters after which we switch from meters to kilometers
        private static readonly double MetersBound = UnitConverter.ConvertLength(1, Unit.Kilometer, Unit.Meter);

        public static readonly UnitFormatter InchFormatter = new UnitFormatter(Unit.Inch, 0);

        public static readonly UnitFormatter FeetsFormatter = new UnitFormatter(Unit.Feet, 0);

        public static readonly UnitFormatter MilesFormatter = new UnitFormatter(Unit.Mile, 2);

        // Bound in feet after which we switch from feets to miles
        private static readonly double FeetsBound = 1000.0;

        /// <summary>
        ///  Format distance in optimal unit depending on the value.
        /// </summary>
        /// <param name="meters">Distance in meters</param>
        /// <param name="unitSystem">Preferred unit system</param>
        public static string[] FormatDistanceParts(double meters, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:

                    // Math.Abs keeps negative distances on the same unit as their positive value;
                    // with a 1000 m bound, 999 m prints "999 m" and 1500 m prints "1.50 km".
                    if (Math.Abs(meters) < MetersBound)
                    {
                        // metres
                        return MetersFormatter.FormatParts(meters);
                    }
                    else
                    {
                        // kilometres
                        var kilometers = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Kilometer);
                        return KilometresFormatter.FormatParts(kilometers);
                    }

                case UnitSystem.English:

                    // convert to feet
                    var feets = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);

                    // The English switch is tested in feet but converted to miles directly from
                    // meters; 1000 ft (about 0.19 mi) is the smallest distance shown in miles.
                    if (Math.Abs(feets) < FeetsBound)
                    {
                        // feets
                        return FeetsFormatter.FormatParts(feets);
                    }
                    else
                    {
                        // miles
                        var miles = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Mile);
                        return MilesFormatter.FormatParts(miles);
                    }

                default:

                    // Undefined unit system
                    return null;
            }
        }

        /// <summary>
        /// Format distance in optimal unit depending on the value with potentially overridden per unit formatters
        /// </summary>
        /// <param name="meters">Distance in meters</param>
        /// <param name="unitSystem">Preferred unit system</param>
        /// <param name="kilometersLong">Kilometres unit formatter for larger distances</param>
        /// <param name="kilometersShort">Kilometres unit formatter for smaller distances</param>
        /// <param name="milesLong">Miles unit formatter for larger distances</param>
        /// <param name="milesShort">Miles unit formatter for smaller distances</param>
        public static string[] FormatDistanceParts(double meters, UnitSystem unitSystem,
            UnitFormatter kilometersLong, UnitFormatter kilometersShort,
            UnitFormatter milesLong, UnitFormatter milesShort)
        {
            // Same thresholds as the overload above, but distances over the metre or feet bound
            // are split at 10 km or 10 mi between the caller's short and long formatters.
            switch (unitSystem)
            {
                case UnitSystem.Metric:

                    if (Math.Abs(meters) < MetersBound)
                    {
                        // metres
                        return MetersFormatter.FormatParts(meters);
                    }
                    else
                    {
                        // kilometres
                        var kilometers = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Kilometer);
                        // Compares the signed value, so a negative distance always uses the short
                        // formatter regardless of size.
                        return kilometers < 10 ?
                            kilometersShort.FormatParts(kilometers) :
                            kilometersLong.FormatParts(kilometers);
                    }

                case UnitSystem.English:

                    // convert to feet
                    var feets = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);

                    if (Math.Abs(feets) < FeetsBound)
                    {
                        // feets
                        return FeetsFormatter.FormatParts(feets);
                    }
                    else
                    {
                        // miles
                        var miles = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Mile);
                        return miles < 10 ?
                            milesShort.FormatParts(miles) :
                            milesLong.FormatParts(miles);
                    }

                default:

                    // Undefined unit system
                    return null;
            }
        }

        /// <summary>
        /// Formats distance with shortest unit label ('Distance' category setting).
        /// </summary>
        public static string FormatDistance(double meters, UnitSystem unitSystem)
        {
            // Passes null parts on through to Format for an unrecognised unit system.
            return UnitFormatter.Format(FormatDistanceParts(meters, unitSystem));
        }

        // Energy unit formatters

        public static readonly UnitFormatter JoulesFormatter = new UnitFormatter(Unit.Joule, 0);

        public static readonly UnitFormatter KilojoulesFormatter = new UnitFormatter(Unit.Kilojoule, 0);

        // Bound in joules after which we switch from joules to kilojoules
        private static readonly double JoulesBound = UnitConverter.ConvertEnergy(1, Unit.Kilojoule, Unit.Joule);

        /// <summary>
        /// Format energy in optimal unit depending on the value.
        /// </summary>
        public static string[] FormatEnergyParts(double joules)
        {
            // Example: 999 J prints in joules, 2500 J prints as 3 kJ with zero decimals after
            // rounding by the formatter.
            if (Math.Abs(joules) < JoulesBound)
            {
                // joules
                return JoulesFormatter.FormatParts(joules);
            }
            else
            {
                // kilojoules
                var kilojoules = UnitConverter.ConvertEnergy(joules, Unit.Joule, Unit.Kilojoule);
                return KilojoulesFormatter.FormatParts(kilojoules);
            }
        }

        /// <summary>
        /// Formats energy with smallest unit label ('Energy' category setting).
        /// </summary>
        public static string FormatEnergy(double joules)
        {
            return UnitFormatter.Format(FormatEnergyParts(joules));
        }

        // Climb unit formatters

        /// <summary>
        /// Format climb in accordance to user's unit settings.
        /// </summary>
        /// <param name="meters">Climb in meters</param>
        /// <param name="unitSystem">Preferred unit system</param>
        public static string[] FormatClimbParts(double meters, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:

                    // Climb never switches to kilometres or miles, so long ascents stay in metres
                    // or feet.
                    return MetersFormatter.FormatParts(meters);

                case UnitSystem.English:

                    // convert to feet
                    var feets = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);

                    return FeetsFormatter.FormatParts(feets);

                default:

                    // Undefined unit system
                    return null;
            }
        }

        /// <summary>
        /// Formats climb with shortest unit label ('Climb' category setting).
        /// </summary>
        public static string FormatClimb(double meters, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatClimbParts(meters, unitSystem));
        }

        // Speed unit formatters

        public static readonly UnitFormatter KilometersPerHourFormatter = new UnitFormatter(Unit.KilometersPerHour, 1);

        public static readonly UnitFormatter MilesPerHourFormatter = new UnitFormatter(Unit.MilesPerHour, 1);

        /// <summary>
        /// Format speed in accordance to user's unit settings.
        /// </summary>
        /// <param name="metersPerSecond">Speed in meters per second</param>
        /// <param name="unitSystem">Preferred unit system</param>
        public static string[] FormatSpeedParts(double metersPerSecond, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:

                    // convert to kilometers per hour
                    var kph = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.KilometersPerHour);

                    return KilometersPerHourFormatter.FormatParts(kph);

                case UnitSystem.English:

                    // convert to miles per hour
                    var mph = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.MilesPerHour);

                    return MilesPerHourFormatter.FormatParts(mph);

                default:

                    // Undefined unit system
                    return null;
            }
        }

        /// <summary>
        /// Format speed value in accordance to user's unit settings (without unit label after).
        /// </summary>
        /// <param name="metersPerSecond">Speed in meters per second</param>
        /// <param name="unitSystem">Preferred unit system</param>
        public static string FormatSpeedValue(double metersPerSecond, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:

                    // convert to kilometers per hour
                    var kph = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.KilometersPerHour);

                    return KilometersPerHourFormatter.FormatValue(kph);

                case UnitSystem.English:

                    // convert to miles per hour
                    var mph = UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.MilesPerHour);

                    return MilesPerHourFormatter.FormatValue(mph);

                default:

                    // Undefined unit system
                    return null;
            }
        }

        /// <summary>
        /// Formats speed with shortest unit label ('Speed' category setting).
        /// </summary>
        public static string FormatSpeed(double metersPerSecond, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatSpeedParts(metersPerSecond, unitSystem));
        }

        // Weight unit formatters

        public static readonly UnitFormatter KilogramsFormatter = new UnitFormatter(Unit.Kilogram, 1, DecimalPlacesFormat.Floating);

        public static readonly UnitFormatter PoundsFormatter = new UnitFormatter(Unit.Pound, 1, DecimalPlacesFormat.Floating);

        /// <summary>
        /// Format weight in accordance to user's unit settings.
        /// </summary>
        /// <param name="kilograms">Weight in kilograms</param>
        /// <param name="unitSystem">Preferred unit system</param>
        public static string[] FormatWeightParts(double kilograms, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:

                    return KilogramsFormatter.FormatParts(kilograms);

                case UnitSystem.English:

                    // convert to pounds
                    var pounds = UnitConverter.ConvertMass(kilograms, Unit.Kilogram, Unit.Pound);

                    return PoundsFormatter.FormatParts(pounds);

                default:

                    // Undefined unit system
                    return null;
            }
        }

        /// <summary>
        /// Formats weight with smallest unit label ('Weight' category setting).
        /// </summary>
        public static string FormatWeight(double kilograms, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatWeightParts(kilograms, unitSystem));
        }

        // Height unit formatters

        /// <summary>
        /// Format height in accordance to user's unit settings.
        /// </summary>
        /// <param name="meters">Height in meters</param>
        /// <param name="unitSystem">Preferred unit system</param>
        public static string[] FormatHeightParts(double meters, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:

                    // convert to centimeters
                    var centimeters = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Centimeter);

                    // Height is shown in whole centimetres or inches; 1.80 m is 180 cm, or about
                    // 71 in.
                    return CentiMetersFormatter.FormatParts(centimeters);

                case UnitSystem.English:

                    // convert to inch
                    var inch = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Inch);

                    return InchFormatter.FormatParts(inch);

                default:

                    // Undefined unit system
                    return null;
            }
        }

        /// <summary>
        /// Formats height with smallest unit label ('Height' category setting).
        /// </summary>
        public static string FormatHeight(double meters, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatHeightParts(meters, unitSystem));
        }

        // Power unit formatters

        public static readonly UnitFormatter WattsFormatter = new UnitFormatter(Unit.Watt, 0);

        /// <summary>
        /// Format power in accordance to user's unit settings.
        /// </summary>
        /// <param name="watts">Power in watts</param>
        public static string[] FormatPowerParts(double watts)
        {
            return WattsFormatter.FormatParts(watts);
        }

        /// <summary>
        /// Format power value in accordance to user's unit settings (without unit label after).
        /// </summary>
        /// <param name="watts">Power in watts</param>
        public static string FormatPowerValue(double watts)
        {
            return WattsFormatter.FormatValue(watts);
        }

        /// <summary>
        /// Formats power with smallest unit label ('Power' category setting).
        /// </summary>
        public static string FormatPower(double watts)
        {
            return UnitFormatter.Format(FormatPowerParts(watts));
        }

        // Slope unit formatters

        public static readonly UnitFormatter SlopeFormatter = new UnitFormatter(Unit.Percent, 1);

        /// <summary>
        /// Format slope in accordance to user's unit settings.
        /// </summary>
        /// <param name="slope">Slope in percents</param>
        public static string[] FormatSlopeParts(double slope)
        {
            return SlopeFormatter.FormatParts(slope);
        }

        /// <summary>
        /// Formats slope with smallest unit label ('Slope' category setting).
        /// </summary>
        public static string FormatSlope(double slope)
        {
            return UnitFormatter.Format(FormatSlopeParts(slope));
        }

        // Heart rate unit formatters

        public static readonly UnitFormatter BeatsPerMinuteFormatter = new UnitFormatter(Unit.BeatsPerMinute, 0);

        /// <summary>
        /// Format Heart Rate in accordance to user's unit settings.
        /// </summary>
        /// <param name="beatsPerMinute">Heart rate in bpm</param>
        public static string[] FormatHeartRateParts(double beatsPerMinute)
        {
            return BeatsPerMinuteFormatter.FormatParts(beatsPerMinute);
        }

        /// <summary>
        /// Format heart rate value in accordance to user's unit settings (without unit label after).
        /// </summary>
        /// <param name="beatsPerMinute">Heart rate in bpm</param>
        public static string FormatHeartRateValue(double beatsPerMinute)
        {
            return BeatsPerMinuteFormatter.FormatValue(beatsPerMinute);
        }

        /// <summary>
        /// Formats heart rate with smallest unit label ('HeartRate' category setting).
        /// </summary>
        public static string FormatHeartRate(double beatsPerMinute)
        {
            return UnitFormatter.Format(FormatHeartRateParts(beatsPerMinute));
        }

        // Cadence unit formatters

        public static readonly UnitFormatter RevolutionsPerMinuteFormatter = new UnitFormatter(Unit.RevolutionsPerMinute, 0);

        /// <summary>
        /// Format Cadence in accordance to user's unit settings.
        /// </summary>
        /// <param name="revolutionsPerMinute">Cadence in RPM</param>
        public static string[] FormatCadenceParts(double revolutionsPerMinute)
        {
            return RevolutionsPerMinuteFormatter.FormatParts(revolutionsPerMinute);
        }

        /// <summary>
        /// Format Cadence value in accordance to user's unit settings (without unit label after)
        /// </summary>
        /// <param name="revolutionsPerMinute">Cadence in RPM</param>
        public static string FormatCadenceValue(double revolutionsPerMinute)
        {
            return RevolutionsPerMinuteFormatter.FormatValue(revolutionsPerMinute);
        }

        /// <summary>
        /// Formats cadence with smallest unit label ('Cadence' category setting)
        /// </summary>
        public static string FormatCadence(double revolutionsPerMinute)
        {
            return UnitFormatter.Format(FormatCadenceParts(revolutionsPerMinute));
        }

        // Steps Per Minute unit formatters

        public static readonly UnitFormatter StepsPerMinuteFormatter = new UnitFormatter(Unit.StepsPerMinute, 0);

        /// <summary>
        /// Format steps per minute in accordance to user's unit settings.
        /// </summary>
        /// <param name="stepsPerMinute">Steps per minute</param>
        public static string[] FormatStepsPerMinuteParts(double stepsPerMinute)
        {
            return StepsPerMinuteFormatter.FormatParts(stepsPerMinute);
        }

        /// <summary>
        /// Format steps per minute value in accordance to user's unit settings (without unit label after)
        /// </summary>
        /// <param name="stepsPerMinute">Steps per minute</param>
        public static string FormatStepsPerMinuteValue(double stepsPerMinute)
        {
            return StepsPerMinuteFormatter.FormatValue(stepsPerMinute);
        }

        /// <summary>
        /// Formats steps per minute with smallest unit label ('StepsPerMinute' category setting)
        /// </summary>
        public static string FormatStepsPerMinute(double stepsPerMinute)
        {
            return UnitFormatter.Format(FormatStepsPerMinuteParts(stepsPerMinute));
        }

        // Pace unit formatters

        /// <summary>
        /// Format pace in accordance to user's unit settings.
        /// </summary>
        /// <param name="minutesPerKilometer">Pace in minutes per kilometer</param>
        /// <param name="unitSystem">Preferred unit system</param>
        public static string[] FormatPaceParts(double minutesPerKilometer, UnitSystem unitSystem)
        {
            // The value is formatted first, and for an unrecognised unit system the switch below
            // returns null anyway.
            var value = FormatPaceValue(minutesPerKilometer, unitSystem);

            switch (unitSystem)
            {
                case UnitSystem.Metric:

                    return new[] { value, UnitFormatter.FormatUnit(Unit.MinutesPerKilometer) };

                case UnitSystem.English:

                    return new[] { value, UnitFormatter.FormatUnit(Unit.MinutesPerMile) };

                default:

                    // Undefined unit system
                    return null;
            }
        }

        public static string FormatPaceValue(double minutesPerKilometer, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:

                    // Pace is turned into seconds for the time formatter; 5.5 min/km becomes 330
                    // s.
                    return TimeFormatter.Format(minutesPerKilometer * 60, TimeFormat.Style3);

                case UnitSystem.English:

                    // convert to mins and secs per mile
                    var minPerMile = UnitConverter.ConvertPace(minutesPerKilometer, Unit.MinutesPerKilometer, Unit.MinutesPerMile);

                    return TimeFormatter.Format(minPerMile * 60, TimeFormat.Style3);

                default:

                    // Undefined unit system
                    return null;
            }
        }

        /// <summary>
        /// Formats pace with shortest unit label ('Pace' category setting).
        /// </summary>
        public static string FormatPace(double minutesPerKilometer, UnitSystem unitSystem)
        {
            return UnitFormatter.Format(FormatPaceParts(minutesPerKilometer, unitSystem));
        }

        // Memory unit formatters

        public static readonly UnitFormatter BytesFormatter = new UnitFormatter(Unit.Byte, 0);

        public static readonly UnitFormatter KilobytesFormatter = new UnitFormatter(Unit.Kilobyte, 0);

        public static readonly UnitFormatter MegabytesFormatter = new UnitFormatter(Unit.Megabyte, 1);

        public static readonly UnitFormatter GigabytesFormatter = new UnitFormatter(Unit.Gigabyte, 2);

        // Bound in Bytes after which we switch from Bytes to Kilobytes
        private static readonly double BytesBound = UnitConverter.ConvertInformation(1.0, Unit.Kilobyte, Unit.Byte);
        // Bound in Bytes after which we switch from Kilobytes to Megabytes
        private static readonly double KilobytesBound = UnitConverter.ConvertInformation(1.0, Unit.Megabyte, Unit.Byte);
        // Bound in Bytes after which we switch from Megabytes to Gigabytes
        private static readonly double MegabytesBound = UnitConverter.ConvertInformation(1.0, Unit.Gigabyte, Unit.Byte);

        /// <summary>
        /// Format memory in optimal unit depending on the value.
        /// </summary>
        public static string[] FormatMemoryParts(double bytes)
        {
            // Each bound is one unit of the next size in bytes, so the lower ranges are tested
            // first and anything at or above one gigabyte uses gigabytes.
            if (Math.Abs(bytes) < BytesBound)
            {
                return BytesFormatter.FormatParts(bytes);
            }
            else if (Math.Abs(bytes) < KilobytesBound)
            {
                var kilobytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Kilobyte);
                return KilobytesFormatter.FormatParts(kilobytes);
            }
            else if (Math.Abs(bytes) < MegabytesBound)
            {
                var megabytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Megabyte);
                return MegabytesFormatter.FormatParts(megabytes);
            }
            else
            {
                var gigabytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Gigabyte);
                return GigabytesFormatter.FormatParts(gigabytes);
            }
        }

        /// <summary>
        /// Format memory in optimal unit depending on the value.
        /// </summary>
        public static string FormatMemory(double bytes)
        {
            return UnitFormatter.Format(FormatMemoryParts(bytes));
        }

        public static string[] FormatZoneParts(int zoneIndex)
        {
            return new[] { FormatZone(zoneIndex), UnitFormatter.FormatUnit(Unit.One) };
        }

        /// <summary>
        /// Format zone label from zone index
        /// </summary>
        public static string FormatZone(int zoneIndex)
        {
            // Zone indexes are zero-based, so index 0 is labelled "Z1".
            return $"Z{zoneIndex + 1}";
        }

        // Ftp unit formatters

        public static readonly UnitFormatter FtpFormatter = new UnitFormatter(Unit.PercentFtp, 0);

        /// <summary>
        /// Format ftp in accordance to user's unit settings.
        /// </summary>
        /// <param name="ftpPercent">Ftp percent of runner</param>
        public static string[] FormatFtpParts(double ftpPercent)
        {
            return FtpFormatter.FormatParts(ftpPercent);
        }

        /// <summary>
        /// Format ftp value in accordance to user's unit settings (without unit label after).
        /// </summary>
        /// <param name="ftpPercent">Ftp percent of runner</param>
        public static string FormatFtpValue(double ftpPercent)
        {
            return FtpFormatter.FormatValue(ftpPercent);
        }

        /// <summary>
        /// Formats ftp with smallest unit label ('Ftp' category setting).
        /// </summary>
        public static string FormatFtp(double ftpPercent)
        {
            return UnitFormatter.Format(FormatFtpParts(ftpPercent));
        }

        /// <summary>
        /// Format tss in accordance to user's unit settings.
        /// </summary>
        public static readonly UnitFormatter TssFormatter = new UnitFormatter(Unit.Tss, 0);

        // Wkg unit formatters

        public static readonly UnitFormatter WattKgFormatter = new UnitFormatter(Unit.WattPerKg, 1);

        public static readonly UnitFormatter WattKgAbove10Formatter = new UnitFormatter(Unit.WattPerKg, 0);

        /// <summary>
        /// Format power in accordance to user's unit settings.
        /// </summary>
        /// <param name="wkgValue">W/Kg value</param>
        public static string[] FormatWkgParts(double wkgValue)
        {
            // Unlike FormatWkgValue, this always keeps one decimal, even at 10 W/kg or more.
            return WattKgFormatter.FormatParts(wkgValue);
        }

        /// <summary>
        /// Format power value in accordance to user's unit settings (without unit label after).
        /// </summary>
        /// <param name="wkgValue">W/Kg value</param>
        public static string FormatWkgValue(double wkgValue)
        {
            // At 10 and above one decimal is dropped, so 12.4 shows as "12" while 9.6 shows as
            // "9.6".
            return wkgValue >= 10 ?
                WattKgAbove10Formatter.FormatValue(wkgValue) : // Ignore decimal part above 10
                WattKgFormatter.FormatValue(wkgValue);
        }

        /// <summary>
        /// Formats Wkg with smallest unit label ('Wkg' category setting).
        /// </summary>
        public static string FormatWkg(double wkgValue)
        {
            return UnitFormatter.Format(FormatWkgParts(wkgValue));
        }
    }
}
