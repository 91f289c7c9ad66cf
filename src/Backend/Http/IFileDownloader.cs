using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Downloads one URL into one local file through a queue of HttpRequestManager.
    /// </summary>
    public interface IFileDownloader
    {
        Uri RequestUri { get; }

        string FilePath { get; }

        /// <summary>
        /// Bytes of the file received so far, including those of an earlier, resumed download.
        /// </summary>
        long DownloadedBytes { get; }

        /// <summary>
        /// Null means one attempt.
        /// </summary>
        DownloaderRetryPolicy RetryPolicy { get; set; }

        /// <summary>
        /// Longest wait for the response headers and for each read of the body.
        /// </summary>
        TimeSpan RequestTimeout { get; set; }

        string ETag { get; }

        DateTimeOffset? LastModified { get; }

        /// <summary>
        /// Keeps the partly downloaded data after a failed or cancelled download, so that it can
        /// be resumed.
        /// </summary>
        bool KeepTempFile { get; set; }

        FileDownloaderValidator Validator { get; }

        /// <summary>
        /// Never throws: every outcome is a result. With from &gt; 0 the download continues after
        /// the bytes already kept in the temp data.
        /// </summary>
        Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken ct);
    }
}
