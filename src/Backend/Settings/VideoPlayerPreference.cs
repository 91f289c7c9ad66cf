/*
 * Player preference, with None as the zero default, then Compatibility and HighQuality.
 */
namespace Sydenor.Backend.Settings
{
    public enum VideoPlayerPreference
    {
        None,
        Compatibility,
        HighQuality
    }
}
