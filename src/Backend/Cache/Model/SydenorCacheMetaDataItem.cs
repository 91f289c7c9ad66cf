/*
 * Mutable, metadata-only record of a cache item, without its value; the parameterless constructor
 * leaves every field at its default.
 */
using System;
using JetBrains.Annotations;

namespace Sydenor.Backend.Cache.Model
{
    internal class SydenorCacheMetaDataItem : ISydenorCacheItem
    {
        public SydenorCacheMetaDataItem()
        {
        }

        /// <summary>
        /// Copies each metadata field, so the provider stores a snapshot. Later changes to the
        /// caller's item object do not reach the stored copy; they need another AddOrUpdate.
        /// </summary>
        public SydenorCacheMetaDataItem([NotNull] ISydenorCacheItem item)
        {
            this.Id = item.Id;
            this.LocalStoreId = item.LocalStoreId;
            this.CreatedAt = item.CreatedAt;
            this.LastUpdated = item.LastUpdated;
            this.Size = item.Size;
            this.LastUsed = item.LastUsed;
            this.LifeTime = item.LifeTime;
            this.ValidityTime = item.ValidityTime;
            this.ETag = item.ETag;
        }

        public string Id { get; set; }
        public string LocalStoreId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset LastUpdated { get; set; }
        public long Size { get; set; }
        public DateTimeOffset LastUsed { get; set; }
        public TimeSpan LifeTime { get; set; }
        public TimeSpan ValidityTime { get; set; }
        public string ETag { get; set; }
    }
}
