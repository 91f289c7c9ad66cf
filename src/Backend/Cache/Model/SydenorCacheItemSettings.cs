/*
 * Mutable bag of the metadata fields that BasicCacheItem copies when an item is created. Each
 * property keeps its type's default until it is set.
 */
using System;

namespace Sydenor.Backend.Cache.Model
{
    public class SydenorCacheItemSettings
    {
        public string Id { get; set; }
        public string LocalStoreId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public DateTimeOffset LastUpdated { get; set; }
        public long Size { get; set; }
        public DateTimeOffset LastUsed { get; set; }
        public TimeSpan LifeTime { get; set; }
        public TimeSpan ValidityTime { get; set; }
        public string ETag { get; set; }

        public SydenorCacheItemSettings()
        {
        }
    }
}
