namespace Sydenor.UI.Video
{
    /// <summary>
    /// Where a route video is played from.
    /// </summary>
    public enum VideoSource
    {
        File,
        Stream
    }
}
