/*
 * Formats a UserConfigurationParams for debug logs as its type name plus user weight, bike weight,
 * diameter and gear ratio; null values print as empty.
 */
namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public static class UserSettingsParamsExtension
    {
        public static string ToLogString(this UserConfigurationParams param)
        {
            return $"{param.GetType()} [uw: {param.UserWeight}, bw: {param.BikeWeight}, " +
                   $"d: {param.WheelDiameter}, g: {param.GearRatio}]";
        }
    }
}
