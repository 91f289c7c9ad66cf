/*
 * Caches items of type T under string ids and runs every query and manipulation through one queue.
 * Each call wraps its request in a job and enqueues it. It then waits by racing the job's
 * completion against resolverTask, which drains the queue through Resolve. Jobs do not do the item
 * work themselves. Each job stores in cachedItems a new task chained onto the id's previous task
 * and completes with that task, which the caller then awaits. With persistence on, the constructor
 * reloads items listed in a metadata file. After each drain, the least recently used items may be
 * evicted to respect the size limit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;
using Sydenor.Utils.Threading;

namespace Sydenor.Backend.Cache
{
    /// <summary>
    ///     Resolver has option to cache items and retrieve them with or without refreshing if enough time passed
    /// </summary>
    /// <typeparam name="T">type of cached item</typeparam>
    internal class BasicCacheItemSyncResolver<T> : ICacheItemSyncResolver<T>
    {
        private static readonly AiUnity.NLog.Core.NLogger Log = SydenorLogger.GetLogger();
        private const string MetaDataCacheFileName = "_cache.json";
        private readonly ISydenorCacheItemProvider<T> itemProvider;
        /// <summary>
        /// Pending query and manipulation jobs; Resolve dequeues them in the order they were
        /// enqueued.
        /// </summary>
        private readonly ConcurrentQueue<BaseCacheResolve> jobQueue; 
        private readonly ISydenorCacheMetaDataProvider metaDataProvider;
        private readonly ICancellationTokenProvider cancellationTokenProvider;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        /// <summary>
        /// Maps an item id to the latest task producing that item. Entries may be pending, faulted
        /// or cancelled tasks, and each new operation on an id awaits the task stored before it.
        /// </summary>
        private readonly Dictionary<string, Task<ISydenorCacheItem<T>>> cachedItems;
        /// <summary>
        /// Wraps Resolve; callers obtain it through GetOrInvokeAsync inside WaitToComplete, so the
        /// queue is drained by whichever waiter triggers it.
        /// </summary>
        private readonly OnlyOneTask<int> resolverTask;
        private readonly SydenorCacheSetup setup;

        /// <summary>
        /// Verbose tracing needs both the logger's debug level and the AppConfig.DebugCaching
        /// switch.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugCaching;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="cacheSetup">cache resolver setup</param>
        /// <param name="itemProvider">supplier of cached item for retrieving load from cache, fetch from resource or refresh (if available)</param>
        /// <param name="metaDataProvider">item cache meta data</param>
        /// <param name="cancellationTokenProvider">cancellation provider</param>
        /// <param name="currentDateTimeProvider">current data time provider</param>
        public BasicCacheItemSyncResolver(SydenorCacheSetup cacheSetup, ISydenorCacheItemProvider<T> itemProvider, ISydenorCacheMetaDataProvider metaDataProvider,
            ICancellationTokenProvider cancellationTokenProvider, ICurrentDateTimeProvider currentDateTimeProvider)
        {
            this.itemProvider = itemProvider;
            this.metaDataProvider = metaDataProvider;
            // A null cancellation provider falls back to the one registered in the IoC container.
            this.cancellationTokenProvider = cancellationTokenProvider ?? IoC.Get<ICancellationTokenProvider>();
            this.currentDateTimeProvider = currentDateTimeProvider;
            this.resolverTask = new OnlyOneTask<int>(Resolve);
            this.jobQueue = new ConcurrentQueue<BaseCacheResolve>();
            this.cachedItems = new Dictionary<string, Task<ISydenorCacheItem<T>>>();
            this.setup = cacheSetup;

            // Reloading happens only for persisted caches; the metadata file sits in the cache
            // directory created under AppConfig.DataDir.
            if (setup.Persist)
            {
                var file = Path.Combine(setup.CreateCacheDir(AppConfig.DataDir), MetaDataCacheFileName);
                // Init returns the stored item definitions; a null or empty result leaves the
                // cache empty.
                var itemsDefinitions = metaDataProvider.Init(file);
                if (itemsDefinitions != null && itemsDefinitions.Count > 0)
                {
                    InitCache(itemsDefinitions);
                }
            }
        }

        /// <inheritdoc />
        public int Count => this.cachedItems.Count;

        /// <inheritdoc />
        public async Task<ISydenorCacheItem<T>> QueryAsync(CacheItemQuery query, CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug($"Query item started {query} | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
            }

            // The first await only covers queueing, and its result is the item task that
            // ProcessGet placed in cachedItems.
            var resolveTask = await AddToQueue(new CacheItemQueryResolve<T>(query, ct)).ConfigureAwait(false);

            if (Debug)
            {
                Log.Debug($"Query item {query} wait for work task | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
            }

            // The second await is where the item is actually created, refreshed or restored,
            // outside the queue.
            return await resolveTask.ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task ManipulateCacheAsync(CacheManipulation manipulation, CancellationToken ct = default)
        {
            if (Debug)
            {
                Log.Debug($"Manipulation cache started {manipulation} | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
            }

            var toResolve = new ManipulationCacheResolve(manipulation, ct);
            // As with queries, the awaited result is a task representing the manipulation's own
            // work, which is awaited next.
            var resolveTask = await AddToQueue(toResolve).ConfigureAwait(false);

            if (Debug)
            {
                Log.Debug($"Manipulation cache {manipulation} wait for work task | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
            }

            await resolveTask.ConfigureAwait(false);
        }

        /// <summary>
        /// Items whose reload returns null are skipped, so Count reflects only definitions that
        /// could be loaded.
        /// </summary>
        private void InitCache(List<ISydenorCacheItem> items)
        {
            foreach (var item in items)
            {
                var loadItem = ReloadItem(item);
                if (loadItem != null)
                {
                    cachedItems.Add(item.Id, loadItem);
                }
            }
        }

        /// <summary>
        /// Returns an already completed task, so reloaded items look like finished lookups. Returns
        /// null when the local store has no item, and in that case also removes its metadata. Also
        /// returns null when loading throws, which is only logged.
        /// </summary>
        private Task<ISydenorCacheItem<T>> ReloadItem(ISydenorCacheItem itemDef)
        {
            try
            {
                var cacheItem = itemProvider.Load(itemDef);
                if (cacheItem == null)
                {
                    Log.Debug("Item with id: " + itemDef.Id + " was not exist in local store");
                    metaDataProvider.Delete(itemDef);
                    return null;
                }
                return Task.FromResult(cacheItem);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Reloading item " + itemDef.Id + " from local store was failed");
                return null;
            }
        }

        /// <summary>
        /// Completes the job with the item task from ProcessGet, not with the item itself. Any
        /// synchronous failure, including an unknown query type, becomes the job's exception.
        /// </summary>
        private void ResolveQuery(CacheItemQueryResolve<T> toResolve)
        {
            if (Debug)
            {
                Log.Debug($"Resolving query item with id: {toResolve.Query}");
            }

            try
            {
                switch (toResolve.Query.Type)
                {
                    case CacheItemQueryType.Get:
                        toResolve.CompletionSource.SetResult(ProcessGet(toResolve.Query.Id, false, toResolve.CancellationToken));
                        break;
                    // refresh if last refreshed is more than setup is allowed, otherwise return as normal get (may load from cache)
                    case CacheItemQueryType.ForceRefreshedGet:
                        toResolve.CompletionSource.SetResult(ProcessGet(toResolve.Query.Id, true, toResolve.CancellationToken));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(CacheItemQuery.Type), $"Query type {toResolve.Query.Type} is not supported");
                }
            }
            catch (Exception e)
            {
                Log.Warn("Query item cannot be resolved, cause: " + e.Message);
                // Faulting the completion source lets the waiting caller's AddToQueue rethrow the
                // error instead of hanging.
                toResolve.CompletionSource.SetException(e);
            }
        }

        /// <summary>
        /// Each branch returns a Task describing the manipulation's work, which becomes the job's
        /// result for ManipulateCacheAsync to await.
        /// </summary>
        private void ResolveManipulation(ManipulationCacheResolve toResolve)
        {
            if (Debug)
            {
                Log.Debug($"Resolving manipulation with id: {toResolve.Manipulation}");
            }

            try
            {
                switch (toResolve.Manipulation.Type)
                {
                    case CacheManipulationType.DeleteItem:
                        toResolve.CompletionSource.SetResult(ProcessDeleteItem(toResolve.Manipulation));
                        break;
                    case CacheManipulationType.CleanUnused:
                        toResolve.CompletionSource.SetResult(CleanUnused());
                        break;
                    case CacheManipulationType.CheckAndClearOverSize:
                        toResolve.CompletionSource.SetResult(ProcessClearItemsOverSize());
                        break;
                    case CacheManipulationType.UpdateItem:
                        // An UpdateItem manipulation that is not an UpdateCacheManipulation<T>
                        // fails the cast; the exception is caught below and passed to the caller.
                        toResolve.CompletionSource.SetResult(ProcessUpdateItem((UpdateCacheManipulation<T>) toResolve.Manipulation, toResolve.CancellationToken));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(CacheManipulation.Type), $"Manipulation type {toResolve.Manipulation.Type} is not supported");
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Manipulation job can not be resolved, cause: " + e.Message);
                toResolve.CompletionSource.SetException(e);
            }
        }

        /// <summary>
        /// Sums the Size of items whose tasks completed successfully. Pending, faulted and
        /// cancelled entries count as zero.
        /// </summary>
        private long GetItemsTotalSize()
        {
            var reloadedItems = this.cachedItems.Values
                .Where((i) => i.IsCompleted && !i.IsFaulted && !i.IsCanceled)
                .Select((t) => t.Result)
                .OrderBy((i) => i.LastUsed)
                .ToList();

            var totalSize = reloadedItems.Sum((i) => i.Size);
            return totalSize;
        }

        /// <summary>
        /// Evicts items in ascending LastUsed order until the total fits setup.TotalSize. Example:
        /// sizes 40, 30 and 50 with the 40-sized item used least recently, and a limit of 100. The
        /// total is 120, so removing the 40 leaves 80 and the loop stops. Only successfully
        /// completed items can be evicted.
        /// </summary>
        private async Task ProcessClearItemsOverSize()
        {
            if (setup.IsSizeLimited)
            {
                var reloadedItems = this.cachedItems.Values
                    .Where((i) => i.IsCompleted && !i.IsFaulted && !i.IsCanceled)
                    .Select((t) => t.Result)
                    .OrderBy((i) => i.LastUsed)
                    .ToList();

                var totalSize = reloadedItems.Sum((i) => i.Size);
                if (totalSize > setup.TotalSize)
                {
                    double freedSize = 0;
                    var deletedItems = new List<ISydenorCacheItem>();
                    // The null check inside guards against running out of candidates when pending
                    // items hold the rest of the size.
                    while (totalSize - freedSize > setup.TotalSize)
                    {
                        var oldestItem = reloadedItems.FirstOrDefault();
                        if (oldestItem == null)
                        {
                            Log.Warn("Cannot process cleanup of cache, because nothing to delete");
                            break;
                        }

                        reloadedItems.Remove(oldestItem);
                        this.cachedItems.Remove(oldestItem.Id);
                        freedSize += oldestItem.Size;
                        this.itemProvider.Delete(oldestItem);
                        deletedItems.Add(oldestItem);
                    }

                    // Metadata for all evicted items is removed in one call after the map and the
                    // item store have been updated.
                    await metaDataProvider.DeleteAll(deletedItems).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Removes items whose LastUsed plus LifeTime lies before now. For example, an item last
        /// used two hours ago with a one-hour LifeTime is dropped. Items still pending or failed
        /// are left alone.
        /// </summary>
        private async Task CleanUnused()
        {
            var refTime = currentDateTimeProvider.GetNow();
            var reloadedItems = this.cachedItems.Values
                .Where(i => i.IsCompleted && !i.IsFaulted && !i.IsCanceled && i.Result.LastUsed + i.Result.LifeTime < refTime)
                .Select(t => t.Result)
                .OrderBy(i => i.LastUsed)
                .ToList();

            foreach (var cacheItem in reloadedItems)
            {
                this.cachedItems.Remove(cacheItem.Id);
                this.itemProvider.Delete(cacheItem);
            }

            await this.metaDataProvider.DeleteAll(reloadedItems).ConfigureAwait(false);
        }

        /// <summary>
        /// Unknown ids complete immediately. For a known id the entry is dropped from the map at
        /// once, and deletion waits for the item's current task.
        /// </summary>
        private Task ProcessDeleteItem(CacheManipulation manipulation)
        {
            if (cachedItems.ContainsKey(manipulation.Id))
            {
                var task = cachedItems[manipulation.Id];
                cachedItems.Remove(manipulation.Id);
                // If the stored task faults, the returned task faults and neither the metadata nor
                // the stored item is deleted.
                return DeleteItemAsync(task);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces the id's task with one that applies UpdateFnc after the previous task. For an
        /// unknown id the item is first created through the provider. The job itself completes
        /// immediately.
        /// </summary>
        private Task ProcessUpdateItem(UpdateCacheManipulation<T> manipulation, CancellationToken ct)
        {
            if (cachedItems.ContainsKey(manipulation.Id))
            {
                cachedItems[manipulation.Id] = ProcessUpdateItemTask(manipulation.UpdateFnc, cachedItems[manipulation.Id]);
            }
            else
            {
                cachedItems.Add(manipulation.Id, ProcessUpdateItemTask(manipulation.UpdateFnc, CreateItemAsync(manipulation.Id, ct)));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A failing update function or provider update returns the old item unchanged. A fault in
        /// the previous task is not caught and propagates to the caller.
        /// </summary>
        private async Task<ISydenorCacheItem<T>> ProcessUpdateItemTask(Func<T, Task<T>> updateFnc, Task<ISydenorCacheItem<T>> oldItemTask)
        {
            var oldItem = await oldItemTask.ConfigureAwait(false);
            try
            {
                var newItemContent = await updateFnc(oldItem.Get()).ConfigureAwait(false);
                return itemProvider.Update(newItemContent, oldItem);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Update item with id: " + oldItem.Id + " was not successful, cache return old value.");
                return oldItem;
            }
        }

        /// <summary>
        /// Metadata is removed before the stored item is deleted.
        /// </summary>
        private async Task DeleteItemAsync(Task<ISydenorCacheItem<T>> itemTask)
        {
            var item = await itemTask.ConfigureAwait(false);
            await metaDataProvider.Delete(item).ConfigureAwait(false);
            itemProvider.Delete(item);
        }

        /// <summary>
        /// Runs the queued jobs one after another and returns how many were dequeued, including
        /// jobs of unsupported type. Cancellation stops the loop and leaves the remaining jobs
        /// queued. Their callers keep looping in WaitToComplete and trigger Resolve again.
        /// </summary>
        private async Task<int> Resolve(CancellationToken ct)
        {
            if (Debug)
            {
                Log.Debug("Resolving start");
            }

            var operationResolved = 0;
            while (jobQueue.Count > 0 && !ct.IsCancellationRequested)
            {
                if (jobQueue.TryDequeue(out BaseCacheResolve item))
                {
                    switch (item.Type)
                    {
                        case CacheJobType.Query:
                            ResolveQuery((CacheItemQueryResolve<T>) item);
                            break;
                        case CacheJobType.Manipulation:
                            ResolveManipulation((ManipulationCacheResolve) item);
                            break;
                        default:
                            Log.Warn($"Type is not supported {item.Type}");
                            break;
                    }

                    operationResolved++;
                }
            }

            if (Debug)
            {
                Log.Debug($"Resolving end {operationResolved}");
            }

            // Eviction runs only after the queue is drained, and only when
            // setup.ShouldBeCleanUpProcessed accepts the current total size.
            if (ShouldCleanUp())
            {
                Log.Debug("Cache: " + setup.Name + " is oversize, need to be clean up");
                await ProcessClearItemsOverSize();
            }

            return operationResolved;
        }

        private bool ShouldCleanUp()
        {
            var size = GetItemsTotalSize();
            return setup.ShouldBeCleanUpProcessed(size);
        }

        /// <summary>
        /// Fetches a new item from the provider and records it in metadata. A cancellation after
        /// the metadata write still cancels the task, even though the metadata entry has been
        /// written.
        /// </summary>
        private async Task<ISydenorCacheItem<T>> CreateItemAsync(string id, CancellationToken ct)
        {
            if (Debug)
            {
                Log.Debug($"Create item started: {id} | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
            }

            var result = await itemProvider.ResolveAsync(id, ct).ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();
            await metaDataProvider.AddOrUpdate(result).ConfigureAwait(false);

            ct.ThrowIfCancellationRequested();
            if (Debug)
            {
                Log.Debug($"Create item ended: {id} |  {Thread.CurrentThread.ManagedThreadId}");
            }

            return result;
        }

        /// <summary>
        /// Awaits the id's previous task and may refresh the item. It then marks the item as used
        /// and saves its metadata. A failed previous task is recovered from the local store through
        /// its metadata definition, when one exists.
        /// </summary>
        private async Task<ISydenorCacheItem<T>> GetItemAsync(string id, Task<ISydenorCacheItem<T>> itemTask, bool forceRefresh, CancellationToken ct)
        {
            if (Debug)
            {
                Log.Debug($"Get item started | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
            }

            ISydenorCacheItem<T> item;

            try
            {
                item = await itemTask.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (Debug)
                {
                    Log.Debug(e, "Cache resolving task finished by error. Try to restore from local store");
                }

                // If the lookup finds no definition, or loading yields nothing, the original
                // exception is rethrown. The failure then spreads to this id's later operations
                // too.
                var itemDef = await metaDataProvider.TryGetItemAsync(id);
                if (itemDef != null)
                {
                    item = itemProvider.Load(itemDef);
                    if (item == null)
                    {
                        await metaDataProvider.Delete(itemDef);
                        // The stale metadata entry is removed before rethrowing, so the next
                        // failure skips the local store.
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }

            ct.ThrowIfCancellationRequested();

            if (Debug)
            {
                Log.Debug($"Get item started:{item.Id} | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
            }

            // Refresh happens when the item is stale, or when a forced refresh is allowed by
            // CanExecuteForceRefresh.
            if (ShouldBeRefreshed(item) || (forceRefresh && CanExecuteForceRefresh((item))))
            {
                if (Debug)
                {
                    Log.Debug($"Get item -refresh start:{item.Id} | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
                }

                try
                {
                    var refreshedItem = await itemProvider.Refresh(item, ct).ConfigureAwait(false);

                    // Stamping LastUpdated restarts the validity window used by ShouldBeRefreshed.
                    refreshedItem.LastUpdated = currentDateTimeProvider.GetNow();

                    if (Debug)
                    {
                        Log.Debug($"Get item -refresh end:{item.Id} | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
                    }

                    await metaDataProvider.AddOrUpdate(refreshedItem).ConfigureAwait(false);
                    return refreshedItem;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation passes through unchanged; any other refresh error falls through
                    // and the old item is returned.
                    throw;
                }
                catch (Exception e)
                {
                    if (Debug)
                    {
                        Log.Debug(e, "Item with id: " + item.Id + " cannot be refreshed, cause: " + e.Message + ", return old version.");
                    }
                }
            }

            // This path is reached when no refresh is needed or a refresh failed. Only here is
            // LastUsed updated, which drives eviction order and CleanUnused.
            ct.ThrowIfCancellationRequested();
            item.LastUsed = currentDateTimeProvider.GetNow();
            await metaDataProvider.AddOrUpdate(item).ConfigureAwait(false);
            return item;
        }

        /// <summary>
        /// A zero ForceRefreshTimeLimit always allows forced refreshes. With a 5-minute limit, an
        /// item updated 3 minutes ago is not refreshed, but one updated 6 minutes ago is.
        /// </summary>
        private bool CanExecuteForceRefresh(ISydenorCacheItem<T> item)
        {
            return item != null && (setup.ForceRefreshTimeLimit == TimeSpan.Zero || currentDateTimeProvider.GetNow() - item.LastUpdated > setup.ForceRefreshTimeLimit);
        }

        /// <summary>
        /// A new id starts a fresh creation. A known id gets a get chained on its previous task,
        /// and the map entry is replaced so the next operation chains onto this one.
        /// </summary>
        private Task<ISydenorCacheItem<T>> ProcessGet(string id, bool forceRefresh, CancellationToken ct)
        {
            if (Debug)
            {
                Log.Debug($"ProcessGet item started {id} | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
            }

            if (!this.cachedItems.ContainsKey(id))
            {
                this.cachedItems.Add(id, CreateItemAsync(id, ct));
            }
            else
            {
                this.cachedItems[id] = GetItemAsync(id, this.cachedItems[id], forceRefresh, ct);
            }

            if (Debug)
            {
                Log.Debug($"ProcessGet item end {id} | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
            }

            return this.cachedItems[id];
        }

        /// <summary>
        /// Example: ValidityTime of 10 minutes and LastUpdated 15 minutes ago gives 15 &gt; 10, so
        /// the item is refreshed.
        /// </summary>
        private bool ShouldBeRefreshed(ISydenorCacheItem<T> item)
        {
            return item != null && currentDateTimeProvider.GetNow() - item.LastUpdated > item.ValidityTime;
        }

        /// <summary>
        /// The resolver runs under this shared token, not the caller's. The caller's token travels
        /// inside the job and only affects the item work.
        /// </summary>
        private CancellationToken GetMainSyncCancellationToken()
        {
            return setup.DependOnUser ? cancellationTokenProvider.GetUserOperationToken() : cancellationTokenProvider.GetOperationToken();
        }

        /// <summary>
        /// Returns the job's result, a task for the item, so the caller can await queueing and item
        /// work separately.
        /// </summary>
        private async Task<Task<ISydenorCacheItem<T>>> AddToQueue(CacheItemQueryResolve<T> jobToResolve)
        {
            this.jobQueue.Enqueue(jobToResolve);

            if (Debug)
            {
                Log.Debug($"Query item {jobToResolve} wait for completion | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
            }

            await WaitToComplete(jobToResolve).ConfigureAwait(false);
            return await jobToResolve.CompletionSource.Task.ConfigureAwait(false);
        }

        private async Task<Task> AddToQueue(ManipulationCacheResolve jobToResolve)
        {
            this.jobQueue.Enqueue(jobToResolve);

            if (Debug)
            {
                Log.Debug($"Manipulation cache {jobToResolve} wait for completion | ThreadId: {Thread.CurrentThread.ManagedThreadId}");
            }

            await WaitToComplete(jobToResolve).ConfigureAwait(false);
            return await jobToResolve.CompletionSource.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Loops until the job completes. If the resolver run ends or is cancelled before reaching
        /// this job, the next iteration invokes it again.
        /// </summary>
        private async Task WaitToComplete(BaseCacheResolve resolve)
        {
            while (!resolve.CommonCompletionTask.IsCompleted)
            {
                await Task.WhenAny(resolve.CommonCompletionTask, this.resolverTask.GetOrInvokeAsync(GetMainSyncCancellationToken())).ConfigureAwait(false);
            }
        }
    }
}
