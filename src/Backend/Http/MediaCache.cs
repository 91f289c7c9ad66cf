/*
 * Serves cached bytes for a URL and refreshes them in the background, once per URL unless the
 * refresh fails. Get looks in the in-memory dictionary, then in the file named after the hash of
 * the URL, and on the first request for a URL it starts RefreshAsync without waiting for it.
 * RefreshAsync downloads with If-Modified-Since taken from the file's write time, and on success
 * it replaces the file and the memory entry and raises the event. memory and refreshed are
 * concurrent dictionaries because Get and the refresh continuations run on different threads.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Images and other small media by URL, kept in memory and in files under the data folder.
    /// Get answers at once with what is cached (or null) and, once a session for each URL, fetches
    /// the URL again; new data is announced by ItemRefreshed on the UI thread.
    /// </summary>
    public static class MediaCache
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(MediaCache));

        private const string CacheDirName = "MediaCache";

        private static readonly ConcurrentDictionary<string, byte[]> memory = new ConcurrentDictionary<string, byte[]>();
        /// <summary>
        /// Used as a set: an entry marks a URL whose refresh has started or finished, and errors
        /// remove the entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> refreshed = new ConcurrentDictionary<string, bool>();
        private static string cacheDir;

        public static event EventHandler<MediaCacheEventArgs> ItemRefreshed;

        public static void Init()
        {
            var dir = Path.Combine(AppConfig.DataDir, CacheDirName);
            Directory.CreateDirectory(dir);
            cacheDir = dir;
        }

        /// <summary>
        /// A relative URL is taken from the CDN.
        /// </summary>
        public static byte[] Get(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // Set up on first use; if two calls race, both create the same folder, which
            // Directory.CreateDirectory accepts when it already exists.
            if (cacheDir == null)
            {
                Init();
            }

            var filePath = GetFilePath(url);
            // A cache miss returns null until a refresh succeeds and ItemRefreshed delivers the
            // data.
            if (!memory.TryGetValue(url, out var data))
            {
                data = LoadFile(filePath);
                if (data != null)
                {
                    memory[url] = data;
                }
            }

            // TryAdd succeeds for only one caller per URL, so concurrent Gets start a single
            // refresh. The task is not awaited and reports through the event.
            if (refreshed.TryAdd(url, true))
            {
                var unawaited = RefreshAsync(url, filePath);
            }

            return data;
        }

        private static async Task RefreshAsync(string url, string filePath)
        {
            try
            {
                var uri = Uri.TryCreate(url, UriKind.Absolute, out var absolute) ? absolute : AppConfig.ResolveCdnUri(url);
                var downloader = new DownloaderToFile(uri.ToString(), filePath);
                if (File.Exists(filePath))
                {
                    // The stored file time stands in for the server's Last-Modified, so an
                    // unchanged file comes back as NotModified and is neither rewritten nor
                    // announced.
                    downloader.LastModified = File.GetLastWriteTimeUtc(filePath);
                }

                var result = await downloader.DownloadAsync(QueueId.Main, CancellationToken.None).ConfigureAwait(false);
                if (!result.IsSuccess)
                {
                    // Cancelled and NotModified results leave the URL marked, so no further
                    // refresh runs for it.
                    if (result.IsError)
                    {
                        // A later Get tries again.
                        refreshed.TryRemove(url, out _);
                    }

                    return;
                }

                if (downloader.LastModified.HasValue)
                {
                    // Kept as the file time, so that the next session asks If-Modified-Since.
                    File.SetLastWriteTimeUtc(filePath, downloader.LastModified.Value.UtcDateTime);
                }

                // Read back from disk because the download went to the file, not to memory.
                var data = File.ReadAllBytes(filePath);
                memory[url] = data;
                // Raised on the UI thread with a null sender, since the class is static.
                Execute.BeginOnUIThread(() => ItemRefreshed?.Invoke(null, new MediaCacheEventArgs(url, data)));
            }
            catch (Exception e)
            {
                refreshed.TryRemove(url, out _);
                log.Warn(e, "Media cache cannot refresh " + url);
            }
        }

        private static byte[] LoadFile(string filePath)
        {
            try
            {
                return File.Exists(filePath) ? File.ReadAllBytes(filePath) : null;
            }
            catch (IOException e)
            {
                log.Warn(e, "Media cache cannot read " + filePath);
                return null;
            }
        }

        private static string GetFilePath(string url)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(url));
                // The SHA-256 hex gives a fixed 64-character file name for any URL, made only of
                // characters that are valid in a path.
                return Path.Combine(cacheDir, Convert.ToHexString(hash).ToLowerInvariant());
            }
        }
    }
}
