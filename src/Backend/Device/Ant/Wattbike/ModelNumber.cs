namespace Sydenor.Backend.Device.Ant.Wattbike
{
    /// <summary>
    /// Model numbers that Wattbike devices report in their product pages.
    /// </summary>
    public enum ModelNumber : ushort
    {
        Trainer = 1,
        Atom = 2,
        AtomX = 3
    }
}
