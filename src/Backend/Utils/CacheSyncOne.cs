using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// CacheSync for a single value: the loader reads the cached value, the refresher fetches a
    /// fresh one, which counts as fresh for the validity span.
    /// </summary>
    public class CacheSyncOne<T>
    {
        private const int Key = 0;

        private readonly CacheSync<int, T> cacheSync;

        public CacheSyncOne(Func<T> loader, Func<Task<T>> refresher, TimeSpan validity)
        {
            if (loader == null)
            {
                throw new ArgumentNullException(nameof(loader));
            }

            if (refresher == null)
            {
                throw new ArgumentNullException(nameof(refresher));
            }

            cacheSync = new CacheSync<int, T>(_ => loader(), (_, __) => refresher(), validity);
        }

        /// <summary>
        /// The cached value, stale or not; a stale value starts a refresh in the background.
        /// </summary>
        public T Get()
        {
            return cacheSync.Get(Key);
        }

        /// <summary>
        /// The cached value while fresh, otherwise the result of a refresh (null when the refresh
        /// found nothing); concurrent calls share one refresh.
        /// </summary>
        public Task<T> GetFreshAsync()
        {
            return cacheSync.GetFreshAsync(Key, CancellationToken.None);
        }

        public bool IsExpired()
        {
            return cacheSync.IsExpired(Key);
        }

        public void SetExpired()
        {
            cacheSync.SetExpired(Key);
        }

        public void SetFresh()
        {
            cacheSync.SetFresh(Key);
        }

        public void SetExpiration(DateTime expiration)
        {
            cacheSync.SetExpiration(Key, expiration);
        }

        public DateTime GetExpiration()
        {
            return cacheSync.GetExpiration(Key);
        }
    }
}
