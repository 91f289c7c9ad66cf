/*
 * A queued metadata write, either AddOrUpdate or Delete on one or many items. Once the provider
 * processes the job, its completion source is set to the internal operation's result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sydenor.Backend.Cache.Model
{
    internal class CacheMetaDataManipulationJob : ICacheMetaDataJob
    {
        public CacheMetaDataManipulationJob(SydenorCacheMetaDataItem item, CacheMetaDataJobType type) : this(
            new List<SydenorCacheMetaDataItem>
            {
                item
            },
            type)
        {
        }

        /// <summary>
        /// QueryItem is rejected with ArgumentException, because lookups use CacheMetaDataQueryJob
        /// instead. Items is kept as passed, so a lazy sequence is enumerated only when the job is
        /// processed.
        /// </summary>
        public CacheMetaDataManipulationJob(IEnumerable<SydenorCacheMetaDataItem> items, CacheMetaDataJobType type)
        {
            if (type == CacheMetaDataJobType.QueryItem)
            {
                throw new ArgumentException($"Type {type} is not supported for manipulation job", nameof(type));
            }

            this.Items = items;
            this.Type = type;
            this.CompletionSource = new TaskCompletionSource<bool>();
        }

        public IEnumerable<SydenorCacheMetaDataItem> Items { get; }

        public CacheMetaDataJobType Type { get; }

        public Task CommonCompletionSourceTask => CompletionSource?.Task;
        public TaskCompletionSource<bool> CompletionSource { get; }
    }
}
