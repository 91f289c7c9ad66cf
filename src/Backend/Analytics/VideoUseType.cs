/*
 * How a video was used, with stream at zero as the default.
 */
namespace Sydenor.Backend.Analytics
{
    public enum VideoUseType
    {
        stream = 0,
        download,
        none
    }
}
