/*
 * Wraps a large-file downloader for one route video and forwards every property to it. It adds a
 * validation function that rejects a finished download whose byte count differs from the info's
 * expected Size. DownloadAsync passes the call through unchanged and only logs an error when the
 * inner result is NotModified, a status video downloads are not expected to return.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia.Logging;

namespace Sydenor.Backend.Route.Video
{
    public class VideoDownloaderToFile: IFileDownloader
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private readonly IFileDownloader downloader;

        public VideoDownloaderToFile(RouteVideoInfo info, string filePath)
        {
            downloader = new DownloaderToLargeFile(info.Url, filePath, 150000000L);
            // The validator receives the inner downloader, so its DownloadedBytes is compared with
            // info.Size; 99 bytes against an expected 100 fails validation.
            downloader.Validator.AddValidationFunc(fileDownloader =>
            {
                if (fileDownloader.DownloadedBytes != info.Size)
                {
                    log.Error("Video download finished - Mismatch between expected file info size and real file info size" +
                              $"[route {info.RouteId}, quality {info.Quality}, result {DownloadedBytes}, " +
                              $"expected size {info.Size}, real size {fileDownloader.DownloadedBytes}]");
                    return false;
                }

                return true;
            });
        }

        public Uri RequestUri => downloader.RequestUri;
        public long DownloadedBytes => downloader.DownloadedBytes;

        public DownloaderRetryPolicy RetryPolicy
        {
            get => downloader.RetryPolicy;
            set => downloader.RetryPolicy = value;
        }

        public TimeSpan RequestTimeout
        {
            get => downloader.RequestTimeout;
            set => downloader.RequestTimeout = value;
        }

        public string ETag => downloader.ETag;
        public DateTimeOffset? LastModified => downloader.LastModified;

        public async Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken ct)
        {
            // With ConfigureAwait(false) the wrapper does not resume on the caller's context;
            // where the caller continues is decided by the caller's own await.
            var result = await downloader.DownloadAsync(queueId, from, ct).ConfigureAwait(false);
            if (result.Status == DownloaderResultStatus.NotModified)
                log.Error($"VideoDownloaderToFile should never be {DownloaderResultStatus.NotModified}");

            return result;
        }

        public bool KeepTempFile
        {
            get => downloader.KeepTempFile;
            set => downloader.KeepTempFile = value;
        }

        public string FilePath => downloader.FilePath;
        public FileDownloaderValidator Validator => downloader.Validator;
    }
}
