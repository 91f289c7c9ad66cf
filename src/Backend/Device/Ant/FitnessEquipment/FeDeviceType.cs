namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Equipment type in byte 1 of the general FE page.
    /// </summary>
    public enum FeDeviceType : byte
    {
        General = 16,
        Treadmill = 19,
        Elliptical = 20,
        Rower = 22,
        Climber = 23,
        NordicSkier = 24,
        Trainer = 25
    }
}
