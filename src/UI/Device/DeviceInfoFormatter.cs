/*
 * Formats a device's hardware data as display text, reading device.DeviceHwData again on each call
 * instead of caching values. Each text field falls back to "N/A" when the value is missing.
 * Battery status instead returns null when no battery value is present.
 */
using System;
using Sydenor.Backend.Device;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Device
{
    public class DeviceInfoFormatter
    {
        private readonly BaseDevice device;

        public DeviceInfoFormatter(BaseDevice device)
        {
            // A null device is rejected here, so every getter can read the field without its own
            // null check.
            this.device = device ?? throw new ArgumentException("Device can not be null");
        }

        public string GetBatteryStatus()
        {
            if (device.DeviceHwData.Battery != null)
            {
                // The battery value is formatted as a percentage using UnitFormat.Style2.
                return PercentFormatter.Format(device.DeviceHwData.Battery.Value, UnitFormat.Style2);
            }

            return null;
        }

        public string GetManufacturer()
        {
            return device.DeviceHwData.Manufacturer ?? "N/A";
        }

        public string GetFwRevision()
        {
            return device.DeviceHwData.FwRevision ?? "N/A";
        }

        public string GetSwRevision()
        {
            return device.DeviceHwData.SwRevision ?? "N/A";
        }

        public string GetHwRevision()
        {
            return device.DeviceHwData.HwRevision ?? "N/A";
        }

        public string GetSerial()
        {
            return device.DeviceHwData.Serial ?? "N/A";
        }

        public string GetModel()
        {
            return device.DeviceHwData.Model ?? "N/A";
        }

        public string GetLocation()
        {
            return device.DeviceHwData.Location ?? "N/A";
        }
    }
}
