namespace Sydenor.Backend.Device.Ant.Wahoo
{
    /// <summary>
    /// Model numbers that Wahoo Fitness devices report in their product pages.
    /// </summary>
    public enum ModelNumber : ushort
    {
        Kickr = 1,
        KickrSnap = 2,
        KickrCore = 3,
        KickrBike = 4,
        Tickr = 5
    }
}
