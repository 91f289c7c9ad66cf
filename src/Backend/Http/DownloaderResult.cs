/*
 * Describes how a download ended: a status, plus the HTTP status code for HTTP errors and a text
 * for failures. Instances come only from the static Create methods, each of which fixes the
 * status. IsSuccess, IsCancelled and IsError sort the results for callers, such as MediaCache
 * deciding whether a later Get may try again.
 */
using System.Net;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Outcome of one file download.
    /// </summary>
    public class DownloaderResult
    {
        private DownloaderResult(DownloaderResultStatus status, HttpStatusCode? errorCode = null, string errorText = null)
        {
            Status = status;
            ErrorCode = errorCode;
            ErrorText = errorText;
        }

        public DownloaderResultStatus Status { get; }

        /// <summary>
        /// Only CreateHttpError sets it, and it can be null even there when the HTTP failure
        /// carried no code.
        /// </summary>
        public HttpStatusCode? ErrorCode { get; }

        public string ErrorText { get; }

        /// <summary>
        /// Only Downloaded counts as success; NotModified does not, even though the local file is
        /// still good.
        /// </summary>
        public bool IsSuccess => Status == DownloaderResultStatus.Downloaded;

        public bool IsCancelled => Status == DownloaderResultStatus.Cancelled;

        /// <summary>
        /// Neither downloaded, nor not modified, nor cancelled.
        /// </summary>
        public bool IsError => !IsSuccess && !IsCancelled && Status != DownloaderResultStatus.NotModified;

        public static DownloaderResult CreateDownloaded()
        {
            return new DownloaderResult(DownloaderResultStatus.Downloaded);
        }

        public static DownloaderResult CreateNotModified()
        {
            return new DownloaderResult(DownloaderResultStatus.NotModified);
        }

        public static DownloaderResult CreateCancelled()
        {
            return new DownloaderResult(DownloaderResultStatus.Cancelled);
        }

        public static DownloaderResult CreateHttpError(HttpStatusCode? errorCode, string errorText)
        {
            return new DownloaderResult(DownloaderResultStatus.HttpError, errorCode, errorText);
        }

        public static DownloaderResult CreateNetworkIOError(string errorText)
        {
            return new DownloaderResult(DownloaderResultStatus.NetworkIOError, null, errorText);
        }

        public static DownloaderResult CreateFileIOError(string errorText)
        {
            return new DownloaderResult(DownloaderResultStatus.FileIOError, null, errorText);
        }

        public static DownloaderResult CreateValidationError(string errorText)
        {
            return new DownloaderResult(DownloaderResultStatus.ValidationError, null, errorText);
        }

        public override string ToString()
        {
            // An HttpError with code 404 and the text Not Found prints as HttpError [404] Not
            // Found. A status without a code prints a dash in the brackets, e.g. NetworkIOError
            // [-] timeout.
            return IsSuccess ? "Downloaded" : $"{Status} [{(ErrorCode.HasValue ? ((int) ErrorCode.Value).ToString() : "-")}] {ErrorText}";
        }
    }
}
