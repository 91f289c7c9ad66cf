namespace PeldaRia.Video.SydenorVideoPlayer
{
    /// <summary>
    /// Decodes the frames that SydenorVideoPlayer shows.
    /// </summary>
    public interface IFrameProvider
    {
        /// <summary>
        /// Logs each decoded frame when set.
        /// </summary>
        bool Debug { get; set; }
    }
}
