namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    ///     The Device Types defined by the Garmin ANT SDK. See the Garmin ANT Message Protocol and Usage documentation.
    /// </summary>
    public enum AntDeviceType : byte
    {
        /// <summary>
        /// Byte-sized device type codes; values must match the ANT device type field.
        /// </summary>
        Hub = 8,
        BikePower = 11,
        RemoteControl = 16,
        FitnessEquipment = 17,
        GeoCache = 19,
        PowerBeam = 24,
        /// <summary>
        /// Alias that shares its value with PowerBeam.
        /// </summary>
        Ic = PowerBeam,
        GarminRunningPod = 30,
        HeartRate = 120,
        SpeedAndCadence = 121,
        CadenceOnly = 122,
        SpeedOnly = 123,
        StrideSpeedAndDistance = 124
    }
}
