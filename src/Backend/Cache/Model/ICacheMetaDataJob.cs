/*
 * A metadata job exposing its type and a Task that callers can await.
 */
namespace Sydenor.Backend.Cache.Model
{
    using System.Threading.Tasks;
    internal interface ICacheMetaDataJob
    {
        public CacheMetaDataJobType Type { get; }
        public Task CommonCompletionSourceTask { get; }
    }
}
