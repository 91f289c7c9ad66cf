namespace Sydenor.Backend.Device.Ant.Zycle
{
    /// <summary>
    /// Model numbers that Zycle devices report in their product pages.
    /// </summary>
    public enum ModelNumber : ushort
    {
        ZBike = 1,
        ZPro = 2,
        SmartZDrive = 3
    }
}
