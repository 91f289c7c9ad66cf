namespace PeldaRia.UI
{
    /// <summary>
    /// How a screen stands on the screens stack: Default and Plain screens cover the screen below
    /// (which is deactivated while covered; Plain ones draw no background of their own), an
    /// Overlay screen leaves the screen below shown under it.
    /// </summary>
    public enum ScreenStyle
    {
        Default,
        Plain,
        Overlay
    }
}
