namespace Sydenor.Backend.Device.Ant.Iiii
{
    /// <summary>
    /// Model numbers that 4iiii devices report in their product pages.
    /// </summary>
    public enum ModelNumber : ushort
    {
        Precision = 1,
        PrecisionPro = 2,
        Podiiiium = 3,
        Viiiiva = 4
    }
}
