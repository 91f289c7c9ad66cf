namespace Sydenor.Backend.Device.Ant.Tacx
{
    /// <summary>
    /// Model numbers that Tacx devices report in their product pages.
    /// </summary>
    public enum ModelNumber : ushort
    {
        Flux = 1,
        Neo = 2,
        Neo2T = 3,
        Flow = 4,
        Vortex = 5,
        Bushido = 6,
        Genius = 7
    }
}
