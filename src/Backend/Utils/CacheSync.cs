using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Keeps a locally cached value per key in sync with its source. The loader reads what is
    /// cached now (the owner keeps the data); the refresher fetches a fresh value and stores it
    /// where the loader finds it. A key is fresh for the validity span after a refresh that gave a
    /// value, and expired before its first refresh.
    /// </summary>
    public class CacheSync<TKey, T>
    {
        private sealed class Entry
        {
            public DateTime ExpiresAt = DateTime.MinValue;

            /// <summary>
            /// Raised by every SetExpired, so a refresh started before it neither makes the key
            /// fresh nor is joined by later calls.
            /// </summary>
            public int Version;

            public Task<T> RefreshTask;

            public int RefreshVersion;
        }

        private readonly Func<TKey, T> loader;

        private readonly Func<TKey, CancellationToken, Task<T>> refresher;

        private readonly TimeSpan validity;

        private readonly Dictionary<TKey, Entry> entries = new Dictionary<TKey, Entry>();

        public CacheSync(Func<TKey, T> loader, Func<TKey, CancellationToken, Task<T>> refresher, TimeSpan validity)
        {
            this.loader = loader ?? throw new ArgumentNullException(nameof(loader));
            this.refresher = refresher ?? throw new ArgumentNullException(nameof(refresher));
            this.validity = validity;
        }

        /// <summary>
        /// The cached value, stale or not; a stale key starts a refresh in the background, whose
        /// refresher stores and announces the fresh value.
        /// </summary>
        public T Get(TKey key)
        {
            if (IsExpired(key))
            {
                _ = GetFreshAsync(key, CancellationToken.None);
            }

            return loader(key);
        }

        /// <summary>
        /// The cached value while the key is fresh, otherwise the result of a refresh (null when
        /// the refresh found nothing). Calls that come while a refresh of the key is running wait
        /// for that refresh instead of starting another.
        /// </summary>
        public async Task<T> GetFreshAsync(TKey key, CancellationToken token)
        {
            Task<T> task;
            TaskCompletionSource<T> started = null;
            int startedVersion = 0;
            lock (entries)
            {
                var entry = GetEntry(key);
                if (DateTimeUtils.Now < entry.ExpiresAt)
                {
                    task = null;
                }
                else if (entry.RefreshTask != null && !entry.RefreshTask.IsCompleted && entry.RefreshVersion == entry.Version)
                {
                    task = entry.RefreshTask;
                }
                else
                {
                    started = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                    startedVersion = entry.Version;
                    entry.RefreshTask = started.Task;
                    entry.RefreshVersion = startedVersion;
                    task = started.Task;
                }
            }

            if (task == null)
            {
                return loader(key);
            }

            if (started != null)
            {
                await RefreshAsync(key, token, started, startedVersion).ConfigureAwait(false);
            }

            return await task.ConfigureAwait(false);
        }

        public bool IsExpired(TKey key)
        {
            lock (entries)
            {
                return !entries.TryGetValue(key, out var entry) || DateTimeUtils.Now >= entry.ExpiresAt;
            }
        }

        public void SetExpired(TKey key)
        {
            lock (entries)
            {
                var entry = GetEntry(key);
                entry.ExpiresAt = DateTime.MinValue;
                entry.Version++;
            }
        }

        public void SetExpiredAll()
        {
            lock (entries)
            {
                foreach (var entry in entries.Values)
                {
                    entry.ExpiresAt = DateTime.MinValue;
                    entry.Version++;
                }
            }
        }

        /// <summary>
        /// Marks the key fresh for the validity span from now, as after a refresh.
        /// </summary>
        public void SetFresh(TKey key)
        {
            lock (entries)
            {
                GetEntry(key).ExpiresAt = DateTimeUtils.Now + validity;
            }
        }

        /// <summary>
        /// The UTC time at which the key expires.
        /// </summary>
        public void SetExpiration(TKey key, DateTime expiration)
        {
            lock (entries)
            {
                GetEntry(key).ExpiresAt = expiration;
            }
        }

        public DateTime GetExpiration(TKey key)
        {
            lock (entries)
            {
                return entries.TryGetValue(key, out var entry) ? entry.ExpiresAt : DateTime.MinValue;
            }
        }

        private async Task RefreshAsync(TKey key, CancellationToken token, TaskCompletionSource<T> completion, int startedVersion)
        {
            try
            {
                var result = await refresher(key, token).ConfigureAwait(false);
                if (result != null)
                {
                    lock (entries)
                    {
                        var entry = GetEntry(key);
                        if (entry.Version == startedVersion)
                        {
                            entry.ExpiresAt = DateTimeUtils.Now + validity;
                        }
                    }
                }

                completion.SetResult(result);
            }
            catch (OperationCanceledException)
            {
                completion.SetCanceled();
            }
            catch (Exception e)
            {
                completion.SetException(e);
            }
        }

        private Entry GetEntry(TKey key)
        {
            if (!entries.TryGetValue(key, out var entry))
            {
                entry = new Entry();
                entries[key] = entry;
            }

            return entry;
        }
    }
}
