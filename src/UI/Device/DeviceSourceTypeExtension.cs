/*
 * Maps DeviceSourceType values to analytics strings, localized labels, button texts, required data
 * attributes and icon sprites. ToAnalyticsValue accepts a combination of flags: ToSingleValueList
 * splits it into single values, and ToSingleAnalyticsValue maps each one. The other mappings take
 * one value. DisplayName and DisplayButtonText return null for values they do not list, while
 * RequiredAttribute and the icon lookup throw ArgumentOutOfRangeException. Passing a combination
 * of flags to those two therefore throws, unless the combination equals a listed member.
 */
using System;
using PeldaRia.Utils;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Device
{
    public static class DeviceSourceTypeExtension
    {
        /// <summary>
        /// These are the analytics names for each single source type; ToSingleAnalyticsValue
        /// returns them and ToAnalyticsValue joins them with commas.
        /// </summary>
        internal const string DeviceSourceTypeCyclingCadenceGaName = "cycling-cadence";
        internal const string DeviceSourceTypeRunningCadenceGaName = "running-cadence";
        internal const string DeviceSourceTypeHeartRateGaName = "heart-rate";
        internal const string DeviceSourceTypeCyclingPowerGaName = "cycling-power";
        internal const string DeviceSourceTypeRunningPowerGaName = "running-power";
        internal const string DeviceSourceTypeCyclingSpeedToPowerGaName = "cycling-speed-to-power";
        internal const string DeviceSourceTypeRunningSpeedGaName = "running-speed";
        internal const string DeviceSourceTypeCyclingControllableGaName = "cycling-controllable";
        internal const string DeviceSourceTypeRunningControllableGaName = "running-controllable";

        /// <summary>
        /// Icon sprites are loaded from Resources at this path, with {0} replaced by one of the
        /// file names below.
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";

        private const string SensorPowerIconFile = "sensor-power";
        private const string SensorSpeedIconFile = "sensor-speed";
        private const string SensorHeartRateIconFile = "sensor-heartrate";
        private const string SensorCadenceIconFile = "sensor-cadence";
        private const string SensorControllableIconFile = "sensor-controllable";

        private const string SensorRunningSpeedIconFile = "sensor-running-speed";
        private const string SensorRunningCadenceIconFile = "sensor-running-cadence";

        internal static string ToAnalyticsValue(this DeviceSourceType sourceType)
        {
            // For example, a value combining CyclingPower and HeartRate yields "cycling-power" and
            // "heart-rate" separated by a comma, in the order GetValues lists them. Zero yields an
            // empty string.
            return String.Join(",", ToSingleValueList(sourceType).Select(st => st.ToSingleAnalyticsValue()));
        }

        internal static IEnumerable<DeviceSourceType> ToSingleValueList(this DeviceSourceType sourceType)
        {
            // Zero is excluded because HasFlag(0) is true for every value. Any other enum member
            // whose bits are all set in sourceType is included.
            return EnumUtils<DeviceSourceType>.GetValues().Where(eValue => sourceType.HasFlag(eValue) && eValue != (DeviceSourceType)0).ToList();
        }

        internal static string ToSingleAnalyticsValue(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingCadence:
                    return DeviceSourceTypeCyclingCadenceGaName;
                case DeviceSourceType.RunningCadence:
                    return DeviceSourceTypeRunningCadenceGaName;
                case DeviceSourceType.HeartRate:
                    return DeviceSourceTypeHeartRateGaName;
                case DeviceSourceType.CyclingPower:
                    return DeviceSourceTypeCyclingPowerGaName;
                case DeviceSourceType.RunningPower:
                    return DeviceSourceTypeRunningPowerGaName;
                case DeviceSourceType.CyclingSpeedToPower:
                    return DeviceSourceTypeCyclingSpeedToPowerGaName;
                case DeviceSourceType.RunningSpeed:
                    return DeviceSourceTypeRunningSpeedGaName;
                case DeviceSourceType.CyclingControllable:
                    return DeviceSourceTypeCyclingControllableGaName;
                case DeviceSourceType.RunningControllable:
                    return DeviceSourceTypeRunningControllableGaName;
                // A value with no case of its own becomes an empty string, which appears as an
                // empty item in the joined list.
                default:
                    return string.Empty;
            }   
        }

        public static string DisplayName(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingCadence:
                case DeviceSourceType.RunningCadence:
                    return I18n.Settings.Get("devicesCadenceSourceLabel");
                case DeviceSourceType.HeartRate:
                    return I18n.Settings.Get("devicesHeartRateSourceLabel");
                case DeviceSourceType.CyclingPower:
                    // For cycling power the label depends on the platform: one text on mobile and
                    // another everywhere else.
                    return UIScreenUtil.Platform() == PlatformType.Mobile ? I18n.Settings.Get("smartTrainerPowerMeterOneLine") : I18n.Settings.Get("smartTrainerBikePowerMeterOneLine");
                case DeviceSourceType.RunningPower:
                    return I18n.Settings.Get("devicesPowerSourceLabel");
                case DeviceSourceType.CyclingSpeedToPower:
                    return I18n.Settings.Get("classicTrainer");
                case DeviceSourceType.RunningSpeed:
                    return I18n.Settings.Get("devicesSpeedSourceLabel");
                case DeviceSourceType.CyclingControllable:
                case DeviceSourceType.RunningControllable:
                    return I18n.Settings.Get("devicesControllableSourceLabel");
                default:
                    // Unlisted values, including combinations, return null.
                    return null;
            }
        }

        public static string DisplayButtonText(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.CyclingCadence:
                case DeviceSourceType.RunningCadence:
                    return I18n.Settings.Get("addSensor");
                case DeviceSourceType.CyclingPower:
                case DeviceSourceType.CyclingSpeedToPower:
                case DeviceSourceType.CyclingControllable:
                case DeviceSourceType.RunningPower:
                case DeviceSourceType.RunningControllable:
                    return I18n.Settings.Get("addTrainer");
                case DeviceSourceType.RunningSpeed:
                    return I18n.Settings.Get("devicesSpeedSourceLabel");
                default:
                    return null;
            }
        }

        public static SydenorAttribute RequiredAttribute(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                case DeviceSourceType.RunningPower:
                    return SydenorAttribute.Power;
                case DeviceSourceType.CyclingSpeedToPower:
                case DeviceSourceType.RunningSpeed:
                    return SydenorAttribute.Speed;
                case DeviceSourceType.HeartRate:
                    return SydenorAttribute.HeartRate;
                case DeviceSourceType.CyclingCadence:
                case DeviceSourceType.RunningCadence:
                    return SydenorAttribute.Cadence;
                case DeviceSourceType.CyclingControllable:
                case DeviceSourceType.RunningControllable:
                    // Controllable sources require no attribute, so they map to
                    // SydenorAttribute.None rather than throwing.
                    return SydenorAttribute.None;
                default:
                    // Any other value, including combined flags, throws.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public static Sprite IconImage(this DeviceSourceType type)
        {
            var filename = GetIconFilename(type);
            // Resources.Load returns null when no sprite exists at the path. An unlisted type
            // throws in GetIconFilename before any load is attempted.
            return Resources.Load<Sprite>(string.Format(IconsPathFormat, filename));
        }

        private static string GetIconFilename(DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower: return SensorPowerIconFile;
                case DeviceSourceType.CyclingSpeedToPower: return SensorSpeedIconFile;
                case DeviceSourceType.HeartRate: return SensorHeartRateIconFile;
                case DeviceSourceType.CyclingCadence: return SensorCadenceIconFile;
                case DeviceSourceType.CyclingControllable: return SensorControllableIconFile;
                case DeviceSourceType.RunningSpeed: return SensorRunningSpeedIconFile;
                case DeviceSourceType.RunningCadence: return SensorRunningCadenceIconFile;
                // Running power and running controllable reuse the running speed icon.
                case DeviceSourceType.RunningPower:
                case DeviceSourceType.RunningControllable: 
                    return SensorRunningSpeedIconFile;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
