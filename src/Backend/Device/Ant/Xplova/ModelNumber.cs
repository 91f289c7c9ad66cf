namespace Sydenor.Backend.Device.Ant.Xplova
{
    /// <summary>
    /// Model numbers that Xplova devices report in their product pages.
    /// </summary>
    public enum ModelNumber : ushort
    {
        NozaS = 1,
        Noza = 2
    }
}
