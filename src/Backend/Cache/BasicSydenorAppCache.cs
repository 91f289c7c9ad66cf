/*
 * Implements a generic cache front end that hands every request to one BasicCacheItemSyncResolver,
 * built in the constructor from the setup, item provider, metadata provider, cancellation provider
 * and clock. Reads go through QueryAsync with a plain or force-refresh query and return the item's
 * value. Deletes, updates and cleanups go through ManipulateCacheAsync with a manipulation type
 * and an id. An update runs its manipulation and then reads the item back through GetAsync, so the
 * returned value comes from the same path as a normal read. Debug logging runs only when both the
 * logger's debug level and AppConfig.DebugCaching are on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;

namespace Sydenor.Backend.Cache
{
    public class BasicSydenorAppCache<T> : ISydenorCache<T>
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        private readonly ICacheItemSyncResolver<T> resolver;

        /// <summary>
        /// Evaluated on every access, so changing the log level or DebugCaching at runtime takes
        /// effect without rebuilding the cache.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugCaching;

        public BasicSydenorAppCache(
            SydenorCacheSetup setup, 
            ISydenorCacheItemProvider<T> itemProvider, 
            ISydenorCacheMetaDataProvider metaDataProvider,
            ICancellationTokenProvider cancellationTokenProvider,
            ICurrentDateTimeProvider currentDateTimeProvider
            )
        {
            // The resolver is the only state this class holds, and every member below shares it.
            this.resolver = new BasicCacheItemSyncResolver<T>(setup, itemProvider, metaDataProvider,
                cancellationTokenProvider, currentDateTimeProvider);
        }

        public int Count => this.resolver.Count;

        public async Task<T> GetAsync(string id, CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug($"Try to get item with id: {id} on Thread: {Thread.CurrentThread.ManagedThreadId}");
            }

            ISydenorCacheItem<T> result;
            // A failed lookup other than cancellation removes the id from the cache before
            // rethrowing, so the next GetAsync for that id does not find the entry that failed.
            try
            {
                result = await this.resolver.QueryAsync(CacheItemQuery.GetQuery(id), ct).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Cancellation is rethrown as is and leaves the cached item in place.
                if (e is OperationCanceledException) throw;
                
                // in case of any other error, delete item from cache
                await this.resolver.ManipulateCacheAsync(new CacheManipulation(CacheManipulationType.DeleteItem, id), ct);
                // The bare throw keeps the original stack trace, but if the delete above throws,
                // its exception propagates instead.
                throw;
            }

            if (Debug)
            {
                Log.Debug($"Got item with id: {id} on Thread: {Thread.CurrentThread.ManagedThreadId}");
            }

            // Even when the query has completed, a cancellation requested in the meantime wins and
            // no value is returned.
            ct.ThrowIfCancellationRequested();
            return result.Get();
        }

        public async Task<T> GetForceRefreshAsync(string id, CancellationToken ct = default)
        {
            // The force-refresh query has no logging and, unlike GetAsync, does not delete the
            // item when the query fails.
            var result = await this.resolver.QueryAsync(CacheItemQuery.ForceRefreshedGetQuery(id), ct).ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();
            return result.Get();
        }

        public async Task DeleteItemAsync(string id, CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug($"Try to delete item by id: {id} on Thread: {Thread.CurrentThread.ManagedThreadId}");
            }

            await this.resolver.ManipulateCacheAsync(new CacheManipulation(CacheManipulationType.DeleteItem, id), ct)
                .ConfigureAwait(false);
            
            if (Debug)
            {
                Log.Debug($"Item with id: {id} was deleted on Thread: {Thread.CurrentThread.ManagedThreadId}");
            }
        }

        public async Task<T> UpdateAsync(string id, Task<T> updateTask, CancellationToken ct = default)
        {
            // The old value is ignored and every call resolves to the same supplied task, so
            // awaiting it more than once yields the same result.
            return await UpdateAsync(id, oldValue => updateTask, ct);
        }

        public async Task<T> UpdateAsync(string id, Func<T, Task<T>> updateFnc, CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug($"Try to update item by id: {id} on Thread: {Thread.CurrentThread.ManagedThreadId}");
            }

            // The manipulation carries the update function, and the resolver decides how to apply
            // it to the old value.
            await this.resolver.ManipulateCacheAsync(new UpdateCacheManipulation<T>(id, updateFnc), ct)
                .ConfigureAwait(false);

            if (Debug)
            {
                Log.Debug($"Item with id: {id} was update on Thread: {Thread.CurrentThread.ManagedThreadId}");
            }

            // Reading back through GetAsync means a read that fails after the update also deletes
            // the item, as it would in GetAsync.
            return await GetAsync(id, ct);
        }

        public async Task CleanUnusedItemsAsync(CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug($"Try to clean unused items on Thread: {Thread.CurrentThread.ManagedThreadId}");
            }
            
            // CleanUnused and CheckAndClearOverSize act on the whole cache, so no id is passed.
            await this.resolver.ManipulateCacheAsync(new CacheManipulation(CacheManipulationType.CleanUnused, null), ct)
                .ConfigureAwait(false);
            
            if (Debug)
            {
                Log.Debug($"Unused items was clean up on Thread: {Thread.CurrentThread.ManagedThreadId}");
            }
        }

        public async Task CleanOversizeItemsAsync(CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug($"Try to clean oversize items on Thread: {Thread.CurrentThread.ManagedThreadId}");
            }
            
            await this.resolver.ManipulateCacheAsync(new CacheManipulation(CacheManipulationType.CheckAndClearOverSize, null), ct)
                .ConfigureAwait(false);
            
            if (Debug)
            {
                Log.Debug($"Oversize items was clean up on Thread: {Thread.CurrentThread.ManagedThreadId}");
            }
        }

        public async Task CleanUpAsync(CancellationToken ct = default)
        {
            // The two cleanups run one after the other, so the oversize check only sees what is
            // left after unused items are removed.
            await CleanUnusedItemsAsync(ct).ConfigureAwait(false);
            await CleanOversizeItemsAsync(ct).ConfigureAwait(false);
        }
    }
}
