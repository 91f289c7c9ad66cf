/*
 * Downloads one URL to FilePath in stages: DownloadAsync prepares the folder and the temp data,
 * runs DownloadOnceAsync once or through RetryPolicy, then completes or deletes the temp data
 * depending on the result. Each attempt builds a GET with CreateRequest (a Range header when
 * resuming, conditional headers otherwise) and queues it on HttpRequestManager. ReceiveAsync then
 * checks the response, trims the temp data to the start offset and streams the body in through
 * CopyBodyAsync. The downloadedBytes counter is the state shared between these steps: it sets the
 * offset of each attempt, so a retry continues from what earlier attempts wrote. Subclasses supply
 * the storage through the abstract methods, which are called in the order Open, Write, Close, then
 * Complete or Delete.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Common download flow: a GET through a queue of HttpRequestManager (the queue slot is held
    /// until the body is read), the body written to temp data, validation, then the temp data put
    /// in place as FilePath. The subclass decides how the temp data is stored.
    /// </summary>
    public abstract class BaseFileDownloader : IFileDownloader
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(BaseFileDownloader));

        /// <summary>
        /// Used both as the default whole-request timeout and, in CopyBodyAsync, as the longest
        /// wait allowed for any single read of the body.
        /// </summary>
        private static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(30);
        private const int BufferSize = 81920;

        /// <summary>
        /// Bytes of the current file held in the temp data. Download threads write it and
        /// DownloadedBytes reads it, both through Interlocked, so the 64-bit value is never read
        /// half-updated.
        /// </summary>
        private long downloadedBytes;

        protected BaseFileDownloader(string url, string filePath)
        {
            RequestUri = new Uri(url, UriKind.Absolute);
            FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            RequestTimeout = DefaultRequestTimeout;
            Validator = new FileDownloaderValidator();
        }

        public Uri RequestUri { get; }

        public string FilePath { get; }

        public long DownloadedBytes => Interlocked.Read(ref downloadedBytes);

        /// <summary>
        /// Size of the whole file: announced by the server while downloading, the real size after.
        /// </summary>
        public long ContentLength { get; private set; }

        /// <summary>
        /// When null, each download is tried exactly once.
        /// </summary>
        public DownloaderRetryPolicy RetryPolicy { get; set; }

        public TimeSpan RequestTimeout { get; set; }

        /// <summary>
        /// Set it to the ETag of the file kept locally to get NotModified when it did not change;
        /// updated from the response.
        /// </summary>
        public string ETag { get; set; }

        /// <summary>
        /// Sent as If-Modified-Since when set; updated from the response.
        /// </summary>
        public DateTimeOffset? LastModified { get; set; }

        /// <summary>
        /// When true, temp data from a failed or cancelled download stays on disk so that a later
        /// call with from &gt; 0 can resume; validation failures delete it regardless.
        /// </summary>
        public bool KeepTempFile { get; set; }

        public FileDownloaderValidator Validator { get; }

        /// <summary>
        /// Always starts from scratch, because from 0 discards any temp data left by an earlier
        /// download.
        /// </summary>
        public Task<DownloaderResult> DownloadAsync(QueueId queueId, CancellationToken ct = default)
        {
            return DownloadAsync(queueId, 0, ct);
        }

        /// <summary>
        /// A from of 0 or less starts over with empty temp data, and any positive from means
        /// resume, with the actual start taken from the temp length on disk rather than from the
        /// value of from. File errors while preparing are returned as FileIOError before any
        /// request is made.
        /// </summary>
        public async Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken ct)
        {
            DownloaderResult result;
            try
            {
                var directory = Path.GetDirectoryName(Path.GetFullPath(FilePath));
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                if (from <= 0)
                {
                    // The temp data exists from the start, so that a download paused before its
                    // first bytes can be resumed.
                    DeleteTemp();
                    // Closed right away so that no handle stays open while the request waits in
                    // the queue; ReceiveAsync reopens it.
                    OpenTemp(0);
                    CloseTemp();
                }

                // A resumed download continues after what is really on disk.
                Interlocked.Exchange(ref downloadedBytes, from > 0 ? GetTempLength() : 0);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                log.Warn(e, $"Download {RequestUri}: cannot prepare {FilePath}");
                return DownloaderResult.CreateFileIOError(e.Message);
            }

            // Resolved on each call from the Caliburn.Micro IoC container; a null manager throws
            // InvalidOperationException instead of giving a failed DownloaderResult.
            var requestManager = IoC.Get<HttpRequestManager>() ?? throw new InvalidOperationException("HttpRequestManager is not registered.");
            if (RetryPolicy == null)
            {
                result = await DownloadOnceAsync(requestManager, queueId, ct).ConfigureAwait(false);
            }
            else
            {
                // The attempt number is ignored. Each attempt reads DownloadedBytes afresh, so a
                // retry resumes after the bytes the failed attempt already wrote.
                result = await RetryPolicy.SendRequest((attempt, token) => DownloadOnceAsync(requestManager, queueId, token), ct).ConfigureAwait(false);
            }

            try
            {
                // NotModified is not a success, so FilePath keeps its old content and the temp
                // data is dropped unless KeepTempFile is set. Validation errors always delete, so
                // a resume never builds on rejected bytes.
                if (result.IsSuccess)
                {
                    CompleteTemp();
                }
                else if (!KeepTempFile || result.Status == DownloaderResultStatus.ValidationError)
                {
                    DeleteTemp();
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                log.Warn(e, $"Download {RequestUri}: cannot write {FilePath}");
                // A failure to move or delete the temp data turns even a successful download into
                // FileIOError.
                result = DownloaderResult.CreateFileIOError(e.Message);
            }

            // NotModified is the expected answer for an unchanged file, so it is not logged;
            // cancellations and errors are.
            if (!result.IsSuccess && result.Status != DownloaderResultStatus.NotModified)
            {
                log.Info($"Download {RequestUri} finished: {result}");
            }

            return result;
        }

        /// <summary>
        /// Bytes kept in the temp data.
        /// </summary>
        protected abstract long GetTempLength();

        /// <summary>
        /// Prepares the temp data for writing after its first offset bytes; the rest is dropped.
        /// </summary>
        protected abstract void OpenTemp(long offset);

        /// <summary>
        /// Appends count bytes of buffer at the current write position; it is only called between
        /// OpenTemp and CloseTemp.
        /// </summary>
        protected abstract Task WriteTempAsync(byte[] buffer, int count, CancellationToken ct);

        /// <summary>
        /// Releases what OpenTemp opened. It runs in the finally of ReceiveAsync, before
        /// DownloadAsync completes or deletes the temp data.
        /// </summary>
        protected abstract void CloseTemp();

        /// <summary>
        /// Puts the complete temp data in place as FilePath.
        /// </summary>
        protected abstract void CompleteTemp();

        /// <summary>
        /// Removes all temp data; it is used when starting over and after a failure whose data is
        /// not kept.
        /// </summary>
        protected abstract void DeleteTemp();

        /// <summary>
        /// Runs one attempt. It reports Cancelled before queuing if ct is already cancelled, and
        /// maps every failure it catches to a DownloaderResult instead of throwing.
        /// </summary>
        private async Task<DownloaderResult> DownloadOnceAsync(HttpRequestManager requestManager, QueueId queueId, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                return DownloaderResult.CreateCancelled();
            }

            // Read once per attempt and captured by the delegate, so the Range header of the
            // request and the body handling agree on the same start.
            var offset = DownloadedBytes;
            DownloaderResult bodyResult = null;
            var operation = new HttpRequestOperation(CreateRequest(offset), HttpCompletionOption.ResponseHeadersRead, ct)
            {
                // Runs inside the queue slot, so the queue limits whole downloads, not just headers.
                ResponseDelegate = async response => bodyResult = await ReceiveAsync(response, offset, ct).ConfigureAwait(false)
            };

            try
            {
                using (var response = await requestManager.AddOperation(operation, queueId).ConfigureAwait(false))
                {
                    // bodyResult is null when the response delegate produced no result, so the
                    // response's own status and reason phrase become an HttpError.
                    return bodyResult ?? DownloaderResult.CreateHttpError(response.StatusCode, response.ReasonPhrase);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return DownloaderResult.CreateCancelled();
            }
            catch (HttpRequestException e)
            {
                // A status code on the exception means the server answered; without one, the
                // failure is treated as a connection problem.
                return e.StatusCode.HasValue
                    ? DownloaderResult.CreateHttpError(e.StatusCode, e.Message)
                    : DownloaderResult.CreateNetworkIOError(e.Message);
            }
            catch (Exception e) when (e is TimeoutException || e is IOException || e is OperationCanceledException)
            {
                // An OperationCanceledException that reaches here was not caused by ct, so it is
                // reported as NetworkIOError; the earlier filter keeps caller cancellation as
                // Cancelled.
                return DownloaderResult.CreateNetworkIOError(e.Message);
            }
        }

        /// <summary>
        /// Builds the GET for one attempt, with its per-request timeout.
        /// </summary>
        private HttpRequestMessage CreateRequest(long offset)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, RequestUri);
            request.SetTimeout(RequestTimeout);
            if (offset > 0)
            {
                // The range is open-ended: offset 1000 asks for byte 1000 to the end, and
                // ReceiveAsync then expects a 206 whose Content-Range starts at 1000.
                request.Headers.Range = new RangeHeaderValue(offset, null);
            }
            else
            {
                // Conditional only for a whole download; a resumed one needs the rest of the body.
                if (!string.IsNullOrEmpty(ETag))
                {
                    // EntityTagHeaderValue only parses quoted tags, so a bare tag abc is wrapped
                    // in double quotes. An already quoted or weak (W/) tag is kept as given, and a
                    // tag that still fails to parse is not sent.
                    var tag = ETag.StartsWith("\"") || ETag.StartsWith("W/") ? ETag : "\"" + ETag + "\"";
                    if (EntityTagHeaderValue.TryParse(tag, out var entityTag))
                    {
                        request.Headers.IfNoneMatch.Add(entityTag);
                    }
                }

                if (LastModified.HasValue)
                {
                    request.Headers.IfModifiedSince = LastModified;
                }
            }

            return request;
        }

        /// <summary>
        /// Runs inside the queue slot once the headers have arrived. It returns the result of the
        /// attempt and leaves DownloadedBytes at the bytes really written, so a retry can resume.
        /// </summary>
        private async Task<DownloaderResult> ReceiveAsync(HttpResponseMessage response, long offset, CancellationToken ct)
        {
            if (response.StatusCode == HttpStatusCode.NotModified)
            {
                return DownloaderResult.CreateNotModified();
            }

            if (!response.IsSuccessStatusCode)
            {
                return DownloaderResult.CreateHttpError(response.StatusCode, response.ReasonPhrase);
            }

            if (offset > 0)
            {
                if (response.StatusCode != HttpStatusCode.PartialContent)
                {
                    // The server sent the whole file instead of the requested range.
                    offset = 0;
                }
                else if (response.Content.Headers.ContentRange?.From != offset)
                {
                    // A 206 that starts elsewhere would splice the wrong bytes onto the kept data,
                    // so it is refused.
                    return DownloaderResult.CreateHttpError(response.StatusCode, "Unexpected content range: " + response.Content.Headers.ContentRange);
                }
            }

            // Resets the counter to where this body starts. When the server ignored the range this
            // is 0, so progress and a later retry count only bytes of this body.
            Interlocked.Exchange(ref downloadedBytes, offset);
            // The ETag and Last-Modified of the response replace the stored ones only when
            // present, so the next request can ask whether the file changed.
            ETag = response.Headers.ETag?.Tag ?? ETag;
            LastModified = response.Content.Headers.LastModified ?? LastModified;
            var bodyLength = response.Content.Headers.ContentLength;
            // Gives the full size as announced: offset 1000 plus a 4000-byte body gives 5000.
            // Without Content-Length it equals the offset until the body has been read.
            ContentLength = offset + (bodyLength ?? 0);

            try
            {
                // Trims the temp data to offset, dropping any tail past it; when offset was reset
                // to 0, this throws away the earlier partial data.
                OpenTemp(offset);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return DownloaderResult.CreateFileIOError(e.Message);
            }

            try
            {
                var copyResult = await CopyBodyAsync(response, ct).ConfigureAwait(false);
                if (copyResult != null)
                {
                    return copyResult;
                }
            }
            finally
            {
                // Closed in every case, so the temp data has no open handle when DownloadAsync
                // completes or deletes it.
                CloseTemp();
            }

            // A body shorter than Content-Length, e.g. 3500 of 4000 bytes after the connection
            // closed, is a NetworkIOError. The bytes stay counted, so a retry resumes after them.
            var received = DownloadedBytes - offset;
            if (bodyLength.HasValue && received != bodyLength.Value)
            {
                return DownloaderResult.CreateNetworkIOError($"Body ended after {received} of {bodyLength} bytes");
            }

            // Validators see the real size on disk, not the announced one.
            ContentLength = DownloadedBytes;
            if (!Validator.Validate(this))
            {
                return DownloaderResult.CreateValidationError("Downloaded file did not pass validation");
            }

            return DownloaderResult.CreateDownloaded();
        }

        /// <summary>
        /// Returns null when the whole body was written, otherwise the failure.
        /// </summary>
        private async Task<DownloaderResult> CopyBodyAsync(HttpResponseMessage response, CancellationToken ct)
        {
            // Allocated once per attempt. The loop reads at most BufferSize bytes, writes them,
            // then counts them.
            var buffer = new byte[BufferSize];
            Stream body;
            try
            {
                body = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return DownloaderResult.CreateCancelled();
            }
            catch (Exception e) when (e is IOException || e is HttpRequestException)
            {
                return DownloaderResult.CreateNetworkIOError(e.Message);
            }

            using (body)
            {
                while (true)
                {
                    int read;
                    using (var readCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                    {
                        // Each read has its own timeout, so a stalled connection is noticed.
                        readCts.CancelAfter(RequestTimeout);
                        try
                        {
                            read = await body.ReadAsync(buffer, 0, buffer.Length, readCts.Token).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException) when (ct.IsCancellationRequested)
                        {
                            return DownloaderResult.CreateCancelled();
                        }
                        catch (OperationCanceledException)
                        {
                            // Only the read timeout can have cancelled readCts here, because the
                            // filter above catches caller cancellation first.
                            return DownloaderResult.CreateNetworkIOError($"No data for {RequestTimeout.TotalSeconds} s");
                        }
                        catch (Exception e) when (e is IOException || e is HttpRequestException)
                        {
                            return DownloaderResult.CreateNetworkIOError(e.Message);
                        }
                    }

                    // A ReadAsync that returns 0 means the body ended; checking the length is left
                    // to ReceiveAsync.
                    if (read == 0)
                    {
                        return null;
                    }

                    try
                    {
                        await WriteTempAsync(buffer, read, ct).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (ct.IsCancellationRequested)
                    {
                        return DownloaderResult.CreateCancelled();
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        return DownloaderResult.CreateFileIOError(e.Message);
                    }

                    // Counted only after the write succeeded, so DownloadedBytes never includes
                    // bytes that failed to reach the temp data.
                    Interlocked.Add(ref downloadedBytes, read);
                }
            }
        }
    }
}
