namespace Sydenor.Backend.Device.Ant.Extensions
{
    /// <summary>
    /// Raw identification of a device model as its pages report it. A value type, so equal
    /// identifications hash alike in the log-once keys.
    /// </summary>
    public struct ModelIdentification
    {
        public ManufacturerId RawManufacturerId { get; set; }
        public ushort RawModelNumber { get; set; }
        public byte RawHwRevision { get; set; }

        public override string ToString() => $"{RawManufacturerId}/{RawModelNumber}/{RawHwRevision}";
    }
}
