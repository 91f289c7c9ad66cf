using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using fastJSON;
using PeldaRia.Logging;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace PeldaRia.Concurrency
{
    /// <summary>
    /// Files downloaded from URLs into one folder, each stored under its key as the file name. An
    /// index file in the folder keeps, for each key, the URL, when it was fetched and last used,
    /// and its ETag and Last-Modified, so that a refresh downloads only what changed. A file is
    /// fetched again once refreshSpan has passed since its last fetch (or when its URL changes),
    /// and deleted by Load once it has not been used for expirationSpan. A new download is
    /// announced by ItemRefreshed on the UI thread.
    /// </summary>
    public class FileUrlCache
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(FileUrlCache));

        private const string IndexFileName = "cache_index.json";

        private readonly string dir;
        private readonly TimeSpan refreshSpan;
        private readonly TimeSpan expirationSpan;
        private readonly DownloaderRetryPolicy retryPolicy;
        /// <summary>
        /// Guarded by lock(entries), as is refreshes.
        /// </summary>
        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
        /// <summary>
        /// The running refresh of each key, so that concurrent requests share one download.
        /// </summary>
        private readonly Dictionary<string, Task<string>> refreshes = new Dictionary<string, Task<string>>();

        public FileUrlCache(string dir, TimeSpan refreshSpan, TimeSpan expirationSpan, DownloaderRetryPolicy retryPolicy = null)
        {
            this.dir = dir ?? throw new ArgumentNullException(nameof(dir));
            this.refreshSpan = refreshSpan;
            this.expirationSpan = expirationSpan;
            this.retryPolicy = retryPolicy;
        }

        public event EventHandler<FileUrlCacheEventArgs> ItemRefreshed;

        private string IndexPath => Path.Combine(dir, IndexFileName);

        /// <summary>
        /// Reads the index and deletes the files not used for expirationSpan.
        /// </summary>
        public void Load()
        {
            lock (entries)
            {
                entries.Clear();
                try
                {
                    Directory.CreateDirectory(dir);
                    if (File.Exists(IndexPath))
                    {
                        var stored = JSON.ToObject<Dictionary<string, Entry>>(File.ReadAllText(IndexPath));
                        foreach (var pair in stored ?? new Dictionary<string, Entry>())
                        {
                            entries[pair.Key] = pair.Value;
                        }
                    }
                }
                catch (Exception e)
                {
                    // An unreadable index loses what it knew; the files are then fetched again.
                    log.Warn(e, "File cache index cannot be read: " + IndexPath);
                }

                var now = DateTime.UtcNow;
                foreach (var key in entries.Where(e => now - e.Value.UsedAt > expirationSpan).Select(e => e.Key).ToList())
                {
                    DeleteEntry(key);
                }

                SaveIndex();
            }
        }

        /// <summary>
        /// Returns the local path of the key at once, whether the file is there yet or not, and
        /// fetches the URL in the background when the file is missing or due for a refresh.
        /// </summary>
        public string GetAndRefresh(string key, string url, QueueId queueId)
        {
            var path = GetFilePath(key);
            if (IsRefreshNeeded(key, url, path))
            {
                var unawaited = StartRefresh(key, url, queueId, CancellationToken.None);
            }
            else
            {
                Touch(key);
            }

            return path;
        }

        /// <summary>
        /// Returns the local path of the key once the file is fresh: fetched again when it is
        /// missing or due for a refresh. When the fetch fails, an older file is still returned; the
        /// caller checks that the file exists.
        /// </summary>
        public async Task<string> GetRefreshedAsync(string key, string url, QueueId queueId, CancellationToken token)
        {
            var path = GetFilePath(key);
            if (!IsRefreshNeeded(key, url, path))
            {
                Touch(key);
                return path;
            }

            return await StartRefresh(key, url, queueId, token).ConfigureAwait(false);
        }

        public void ClearAll()
        {
            lock (entries)
            {
                DeleteFolderContent();
                entries.Clear();
                SaveIndex();
            }
        }

        /// <summary>
        /// Keeps the maxCount files used most recently and deletes the others.
        /// </summary>
        public void DeleteByCapacity(int maxCount)
        {
            lock (entries)
            {
                var surplus = entries.OrderByDescending(e => e.Value.UsedAt).Skip(Math.Max(0, maxCount)).Select(e => e.Key).ToList();
                if (surplus.Count == 0)
                {
                    return;
                }

                foreach (var key in surplus)
                {
                    DeleteEntry(key);
                }

                SaveIndex();
            }
        }

        /// <summary>
        /// Files cached before version 0.12.3 do not fit the current format, so the whole folder is
        /// emptied and everything is fetched again.
        /// </summary>
        public void TryUpdateTo_0_12_3()
        {
            try
            {
                ClearAll();
            }
            catch (Exception e)
            {
                log.Warn(e, "File cache cannot be emptied: " + dir);
            }
        }

        private bool IsRefreshNeeded(string key, string url, string path)
        {
            lock (entries)
            {
                if (!entries.TryGetValue(key, out var entry) || !File.Exists(path))
                {
                    return true;
                }

                return entry.Url != url || DateTime.UtcNow - entry.RefreshedAt > refreshSpan;
            }
        }

        private Task<string> StartRefresh(string key, string url, QueueId queueId, CancellationToken token)
        {
            lock (entries)
            {
                if (refreshes.TryGetValue(key, out var running))
                {
                    return running;
                }

                var task = RefreshAsync(key, url, queueId, token);
                if (!task.IsCompleted)
                {
                    refreshes[key] = task;
                }

                return task;
            }
        }

        private async Task<string> RefreshAsync(string key, string url, QueueId queueId, CancellationToken token)
        {
            var path = GetFilePath(key);
            try
            {
                var downloader = new DownloaderToFile(url, path) { RetryPolicy = retryPolicy };
                lock (entries)
                {
                    // Conditional request only for the same URL and a file that is still there.
                    if (entries.TryGetValue(key, out var known) && known.Url == url && File.Exists(path))
                    {
                        downloader.ETag = known.ETag;
                        downloader.LastModified = known.LastModified;
                    }
                }

                var result = await downloader.DownloadAsync(queueId, token).ConfigureAwait(false);
                var now = DateTime.UtcNow;
                if (result.IsSuccess || result.Status == DownloaderResultStatus.NotModified)
                {
                    lock (entries)
                    {
                        entries[key] = new Entry
                        {
                            Url = url,
                            ETag = downloader.ETag,
                            LastModified = downloader.LastModified,
                            RefreshedAt = now,
                            UsedAt = now
                        };
                        SaveIndex();
                    }
                }
                else if (!result.IsCancelled)
                {
                    log.Warn($"File cache cannot refresh {key} from {url}: {result}");
                }

                if (result.IsSuccess)
                {
                    var args = new FileUrlCacheEventArgs(key, url, path);
                    Execute.BeginOnUIThread(() => ItemRefreshed?.Invoke(this, args));
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                log.Warn(e, $"File cache cannot refresh {key} from {url}");
            }
            finally
            {
                lock (entries)
                {
                    refreshes.Remove(key);
                }
            }

            return path;
        }

        private void Touch(string key)
        {
            lock (entries)
            {
                if (entries.TryGetValue(key, out var entry))
                {
                    entry.UsedAt = DateTime.UtcNow;
                }
            }
        }

        private string GetFilePath(string key)
        {
            if (string.IsNullOrEmpty(key) || key == IndexFileName || key.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Not a valid cache key: " + key, nameof(key));
            }

            return Path.Combine(dir, key);
        }

        private void DeleteEntry(string key)
        {
            entries.Remove(key);
            var path = Path.Combine(dir, key);
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                log.Warn(e, "File cache cannot delete " + path);
            }
        }

        private void DeleteFolderContent()
        {
            if (!Directory.Exists(dir))
            {
                return;
            }

            foreach (var file in Directory.GetFiles(dir))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    log.Warn(e, "File cache cannot delete " + file);
                }
            }
        }

        /// <summary>
        /// Called under lock(entries).
        /// </summary>
        private void SaveIndex()
        {
            try
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(IndexPath, JSON.ToJSON(entries));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                log.Warn(e, "File cache index cannot be written: " + IndexPath);
            }
        }

        private sealed class Entry
        {
            public string Url;
            public string ETag;
            public DateTimeOffset? LastModified;
            public DateTime RefreshedAt;
            public DateTime UsedAt;
        }
    }
}
