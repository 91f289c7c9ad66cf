namespace Sydenor.Backend.Device.Ant.StagesCycling
{
    /// <summary>
    /// Model numbers that Stages Cycling devices report in their product pages.
    /// </summary>
    public enum ModelNumber : ushort
    {
        PowerMeter = 1,
        Bike = 2
    }
}
