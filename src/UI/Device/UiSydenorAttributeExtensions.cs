using System.Collections.Generic;
using PeldaRia.Utils.Units;
using Sydenor.Backend;
using Sydenor.Backend.User;
using Sydenor.Utils;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Formats UI attribute values and derives them from the measured attribute they rest on:
    /// zones from the user's zone thresholds, W/kg from the weight and % FTP from the FTP.
    /// </summary>
    public static class UiSydenorAttributeExtensions
    {
        /// <summary>
        /// The measured attribute a UI attribute is computed from, e.g. WKG from Power.
        /// </summary>
        public static SydenorAttribute ToSydenorAttribute(this UiSydenorAttribute attribute)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.Power:
                case UiSydenorAttribute.PowerZone:
                case UiSydenorAttribute.WKG:
                case UiSydenorAttribute.Ftp:
                    return SydenorAttribute.Power;
                case UiSydenorAttribute.HeartRate:
                case UiSydenorAttribute.HeartRateZone:
                    return SydenorAttribute.HeartRate;
                case UiSydenorAttribute.Cadence:
                    return SydenorAttribute.Cadence;
                case UiSydenorAttribute.Speed:
                    return SydenorAttribute.Speed;
                default:
                    return SydenorAttribute.Distance;
            }
        }

        /// <summary>
        /// The UI value from the measured one; NaN when it is NaN or the weight, FTP or zones it
        /// needs are missing. A zone is its zero-based index.
        /// </summary>
        public static double FromMeasuredValue(this UiSydenorAttribute attribute, double value, double weight,
            double ftp, IReadOnlyList<UserZoneData> zones)
        {
            if (double.IsNaN(value))
            {
                return double.NaN;
            }

            switch (attribute)
            {
                case UiSydenorAttribute.PowerZone:
                case UiSydenorAttribute.HeartRateZone:
                    return zones == null || zones.Count == 0 ? double.NaN : zones.GetZone(value);
                case UiSydenorAttribute.WKG:
                    return weight > 0 ? value / weight : double.NaN;
                case UiSydenorAttribute.Ftp:
                    return ftp > 0 ? value / ftp * 100 : double.NaN;
                default:
                    return value;
            }
        }

        /// <summary>
        /// The number alone, e.g. "250" for Power or "Z3" for a zone index of 2.
        /// </summary>
        public static string FormatAttributeValue(this UiSydenorAttribute attribute, double value, UnitSystem unitSystem)
        {
            return attribute.FormatAttributeParts(value, unitSystem)[0];
        }

        /// <summary>
        /// The number and the unit label, e.g. { "250", "W" }; zones have an empty unit.
        /// </summary>
        public static string[] FormatAttributeParts(this UiSydenorAttribute attribute, double value, UnitSystem unitSystem)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.Power:
                    return Units.FormatPowerParts(value);
                case UiSydenorAttribute.PowerZone:
                case UiSydenorAttribute.HeartRateZone:
                    return Units.FormatZoneParts((int)value);
                case UiSydenorAttribute.WKG:
                    return new[] { Units.FormatWkgValue(value), Units.FormatWkgParts(value)[1] };
                case UiSydenorAttribute.Ftp:
                    return Units.FormatFtpParts(value);
                case UiSydenorAttribute.HeartRate:
                    return Units.FormatHeartRateParts(value);
                case UiSydenorAttribute.Cadence:
                    return Units.FormatCadenceParts(value);
                case UiSydenorAttribute.Speed:
                    return Units.FormatSpeedParts(value, unitSystem);
                default:
                    return Units.FormatDistanceParts(value, unitSystem);
            }
        }
    }
}
