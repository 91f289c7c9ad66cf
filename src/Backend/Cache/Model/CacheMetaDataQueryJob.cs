/*
 * A queued metadata lookup for one id, whose type is always QueryItem. Its completion source
 * receives the matching item, or null when none is stored.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Cache.Model
{
    internal class CacheMetaDataQueryJob : ICacheMetaDataJob
    {
        public CacheMetaDataQueryJob(string id)
        {
            this.Id = id;
            this.Type = CacheMetaDataJobType.QueryItem;
            this.CompletionSource = new TaskCompletionSource<ISydenorCacheItem>();
        }

        public string Id { get; }

        public CacheMetaDataJobType Type { get; }

        public Task CommonCompletionSourceTask => CompletionSource?.Task;
        public TaskCompletionSource<ISydenorCacheItem> CompletionSource { get; }
    }
}
