namespace Sydenor.Backend.Device.Ant.Saris
{
    /// <summary>
    /// Model numbers that Saris devices report in their product pages.
    /// </summary>
    public enum ModelNumber : ushort
    {
        H3 = 1,
        M2 = 2,
        Magnus = 3,
        Mp1 = 4
    }
}
