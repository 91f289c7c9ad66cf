namespace Sydenor.Backend.Http
{
    public enum DownloaderResultStatus
    {
        /// <summary>
        /// The file was downloaded and validated. None and Ok are other names of this value.
        /// </summary>
        Downloaded = 0,
        None = Downloaded,
        Ok = Downloaded,

        /// <summary>
        /// The server answered 304 to the ETag / Last-Modified of the request; the file was kept.
        /// </summary>
        NotModified,

        Cancelled,

        /// <summary>
        /// The server answered with an error status; ErrorCode holds it.
        /// </summary>
        HttpError,

        /// <summary>
        /// Connection failure, timeout or a body that ended early.
        /// </summary>
        NetworkIOError,

        /// <summary>
        /// The local file could not be written or moved.
        /// </summary>
        FileIOError,

        /// <summary>
        /// The body was received but failed the downloader's validation.
        /// </summary>
        ValidationError
    }
}
