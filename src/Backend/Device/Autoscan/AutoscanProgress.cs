namespace Sydenor.Backend.Device.Autoscan
{
    /// <summary>
    /// Phase of a running autoscan: searching, connecting the power source, then the other
    /// sources.
    /// </summary>
    public enum AutoscanProgress
    {
        None,
        Scan,
        ConnectPower,
        ConnectOther
    }
}
