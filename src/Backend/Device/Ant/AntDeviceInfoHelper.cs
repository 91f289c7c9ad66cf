using System.Linq;

namespace Sydenor.Backend.Device.Ant
{
    public static class AntDeviceInfoHelper
    {
        /// <summary>
        /// Display name of an ANT device: manufacturer and model where known, then the device
        /// number, e.g. "Elite Direto 12345".
        /// </summary>
        public static string ComposeName(string model, string manufacturer, ushort deviceNumber)
        {
            return string.Join(" ", new[] { manufacturer, model, deviceNumber.ToString() }.Where(p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>
        /// Name shown before the device has told its manufacturer, e.g. "Heart Rate 54321".
        /// </summary>
        public static string DefaultName(AntDeviceType type, ushort deviceNumber)
        {
            return ComposeName(TypeName(type), null, deviceNumber);
        }

        private static string TypeName(AntDeviceType type)
        {
            switch (type)
            {
                case AntDeviceType.FitnessEquipment:
                    return "Smart Trainer";
                case AntDeviceType.BikePower:
                    return "Power Meter";
                case AntDeviceType.HeartRate:
                    return "Heart Rate";
                case AntDeviceType.CadenceOnly:
                    return "Cadence";
                default:
                    return type.ToString();
            }
        }
    }
}
