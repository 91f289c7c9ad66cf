namespace Sydenor.Backend.Device
{
    /// <summary>
    /// What a device has told about itself; null where it has not (yet).
    /// </summary>
    public class DeviceHwData
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Serial { get; set; }
        public string HwRevision { get; set; }
        public string SwRevision { get; set; }
        public string FwRevision { get; set; }
        public string Location { get; set; }

        /// <summary>
        /// Battery level in percent.
        /// </summary>
        public byte? Battery { get; set; }
    }
}
