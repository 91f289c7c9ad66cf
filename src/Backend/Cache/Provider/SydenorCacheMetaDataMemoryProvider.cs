/*
 * Keeps cache item metadata in an in-memory list and routes every read and write through a job
 * queue. Each public call either wraps its item in a SydenorCacheMetaDataItem snapshot or builds a
 * query job, then enqueues it and waits for the job's completion source. Resolve, handed to
 * OnlyOneTask in the constructor, drains the queue and runs the internal list operations, so in
 * this class the list changes only there. Subclasses can override Init and the three internal
 * operations.
 */
#define NLOG_ALL

using AiUnity.NLog.Core;
using Sydenor.Backend.Cache.Model;
using Sydenor.Utils.Threading;
using PeldaRia.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Cache.Provider
{
    public class SydenorCacheMetaDataMemoryProvider : ISydenorCacheMetaDataProvider
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        private readonly OnlyOneTask<bool> syncTask;
        private readonly ConcurrentQueue<ICacheMetaDataJob> syncJobs;

        /// <summary>
        /// Debug logging needs both the logger's debug level and AppConfig.DebugCaching to be on.
        /// </summary>
        protected static bool Debug => Log.IsDebugEnabled && Settings.AppConfig.DebugCaching;
        protected List<ISydenorCacheItem> Items { get; set; }

        public SydenorCacheMetaDataMemoryProvider() : this(new List<ISydenorCacheItem>())
        {
        }

        /// <summary>
        /// initItems is copied into a new list, so later changes to the caller's list are not seen.
        /// </summary>
        public SydenorCacheMetaDataMemoryProvider(List<ISydenorCacheItem> initItems)
        {
            syncJobs = new ConcurrentQueue<ICacheMetaDataJob>();
            syncTask = new OnlyOneTask<bool>(Resolve);
            Items = new List<ISydenorCacheItem>(initItems);
        }

        /// <summary>
        /// Returns a copy of the current list, read directly instead of through the queue; source
        /// is not used here.
        /// </summary>
        public virtual List<ISydenorCacheItem> Init(string source)
        {
            return Items.ToList();
        }

        public async Task AddOrUpdate(ISydenorCacheItem item)
        {
            if (Debug)
            {
                Log.Debug("Try to AddOrUpdate item " + item?.Id);
            }

            var job = new CacheMetaDataManipulationJob(new SydenorCacheMetaDataItem(item),
                CacheMetaDataJobType.AddOrUpdate);
            await AddToQueue(job).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("AddOrUpdate finished for item: " + item?.Id);
            }
        }

        public async Task Delete(ISydenorCacheItem item)
        {
            if (Debug)
            {
                Log.Debug("Try to delete one item " + item?.Id);
            }

            var job = new CacheMetaDataManipulationJob(new SydenorCacheMetaDataItem(item),
                CacheMetaDataJobType.Delete);
            await AddToQueue(job).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("Delete finished for item: " + item?.Id);
            }
        }

        public async Task DeleteAll(IEnumerable<ISydenorCacheItem> itemsToDelete)
        {
            if (Debug)
            {
                Log.Debug("Try to delete more items");
            }

            // Select is lazy. Because DeleteInternal runs Any once for each stored item, the
            // sequence is re-enumerated and the items re-wrapped on every pass.
            var job = new CacheMetaDataManipulationJob(itemsToDelete.Select(i => new SydenorCacheMetaDataItem(i)),
                CacheMetaDataJobType.Delete);
            await AddToQueue(job).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("Deleted finished more items");
            }
        }

        public async Task<ISydenorCacheItem> TryGetItemAsync(string id)
        {
            if (Debug)
            {
                Log.Debug("Try to delete more items");
            }

            var job = new CacheMetaDataQueryJob(id);
            await AddToQueue(job).ConfigureAwait(false);
            if (Debug)
            {
                Log.Debug("Deleted finished more items");
            }

            // AddToQueue returns only after the job's task has completed. This await therefore
            // finishes at once with the item, null, or the exception set by Resolve.
            return await job.CompletionSource.Task;
        }

        protected virtual ISydenorCacheItem TryToGetItemInternal(string id)
        {
            // A null or empty id returns null without scanning the list. Otherwise the first
            // stored item with an equal Id is returned.
            return string.IsNullOrEmpty(id) ? default : Items.FirstOrDefault(i => i.Id == id);
        }

        protected virtual bool DeleteInternal(IEnumerable<ISydenorCacheItem> itemsToDelete)
        {
            if (Debug)
            {
                Log.Debug("Try to delete items");
            }

            // Removes every stored item whose Id matches any id in the batch. Stored A, B, C with
            // a batch of B and D removes only B, so removed is 1. Ids that are not stored are
            // ignored, and the result is true either way.
            var removed = this.Items.RemoveAll(item => itemsToDelete.Any(i => item.Id == i.Id));
            if (Debug)
            {
                Log.Debug($"Items {removed} was removed");
            }

            return true;
        }

        protected virtual bool AddOrUpdateInternal(IEnumerable<ISydenorCacheItem> itemsToAdd)
        {
            // If a batch holds two items with the same Id, ToDictionary throws. Resolve then puts
            // that exception on the job.
            var itemsDic = itemsToAdd.ToDictionary(i => i.Id, i => i);
            if (Debug)
            {
                Log.Debug($"Try to add or update {itemsDic.Count} items");
            }

            // Existing entries are removed and the new ones appended, so updated items move to the
            // end. Stored A, B plus a batch of B' and C gives A, B', C with removed at 1. That is
            // logged as one added and one updated.
            var removed = this.Items.RemoveAll(item => itemsDic.ContainsKey(item.Id));
            this.Items.AddRange(itemsDic.Values);
            if (Debug)
            {
                Log.Debug($"Added: {itemsDic.Count - removed} or update: {removed} items");
            }

            return true;
        }

        private async Task AddToQueue(CacheMetaDataManipulationJob manipulationJob)
        {
            // The job is enqueued before waiting, so the run that WaitCompletion starts or joins
            // can find it.
            this.syncJobs.Enqueue(manipulationJob);

            await WaitCompletion(manipulationJob).ConfigureAwait(false);
        }

        private async Task AddToQueue(CacheMetaDataQueryJob queryJob)
        {
            this.syncJobs.Enqueue(queryJob);

            await WaitCompletion(queryJob).ConfigureAwait(false);
        }

        private async Task WaitCompletion(ICacheMetaDataJob job)
        {
            // A run may have checked the queue before this job arrived and finished without it.
            // Looping until the job's own task completes calls GetOrInvokeAsync again instead of
            // waiting on a run that has already finished.
            while (!job.CommonCompletionSourceTask.IsCompleted)
            {
                await Task.WhenAny(job.CommonCompletionSourceTask, this.syncTask.GetOrInvokeAsync())
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Drains the queue synchronously, dispatching each job by type and setting its completion
        /// source. The returned task is already completed with true.
        /// </summary>
        private Task<bool> Resolve(CancellationToken ct)
        {
            if (Debug)
            {
                Log.Debug($"Sync job task executed, jobs: {syncJobs.Count}");
            }

            while (syncJobs.Count > 0)
            {
                if (this.syncJobs.TryDequeue(out var job))
                {
                    if (job.Type == CacheMetaDataJobType.AddOrUpdate || job.Type == CacheMetaDataJobType.Delete)
                    {
                        var manipJob = (CacheMetaDataManipulationJob)job;
                        try
                        {
                            switch (job.Type)
                            {
                                case CacheMetaDataJobType.AddOrUpdate:
                                    manipJob.CompletionSource.SetResult(
                                        this.AddOrUpdateInternal(manipJob.Items));
                                    break;
                                case CacheMetaDataJobType.Delete:
                                    manipJob.CompletionSource.SetResult(
                                        this.DeleteInternal(manipJob.Items));
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            // A failing operation is logged and its exception is passed to the
                            // waiting caller. The loop then carries on with later jobs.
                            Log.Warn(e, $"Manipulation job error for: {manipJob.Type}");
                            manipJob.CompletionSource.SetException(e);
                        }
                    }
                    else if (job.Type == CacheMetaDataJobType.QueryItem)
                    {
                        var queryJob = (CacheMetaDataQueryJob)job;
                        try
                        {
                            switch (job.Type)
                            {
                                case CacheMetaDataJobType.QueryItem:
                                    queryJob.CompletionSource.SetResult(
                                        this.TryToGetItemInternal(queryJob.Id));
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Warn(e, "Query job error for: " + queryJob.Id);
                            queryJob.CompletionSource.SetException(e);
                        }
                    }
                }
            }

            if (Debug)
            {
                Log.Debug($"Sync job task finished, jobs: {syncJobs.Count}");
            }

            return Task.FromResult(true);
        }
    }
}
