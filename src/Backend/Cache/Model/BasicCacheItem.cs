/*
 * Holds one cached value together with its metadata. The metadata is copied either from a settings
 * object when an item is first created, or from an existing item when its value is replaced.
 */
using System;

namespace Sydenor.Backend.Cache.Model
{
    public class BasicCacheItem<T> : ISydenorCacheItem<T>
    {
        private readonly T value;
        public BasicCacheItem(SydenorCacheItemSettings itemSettings, T value)
        {
            this.Id = itemSettings.Id;
            this.LocalStoreId = itemSettings.LocalStoreId;
            this.CreatedAt = itemSettings.CreatedAt;
            this.LastUpdated = itemSettings.LastUpdated;
            this.LifeTime = itemSettings.LifeTime;
            this.ValidityTime = itemSettings.ValidityTime;
            this.Size = itemSettings.Size;
            this.LastUsed = itemSettings.LastUsed;
            this.ETag = itemSettings.ETag;

            this.value = value;
        }

        /// <summary>
        /// Keeps every metadata field of oldItem, including Id, CreatedAt and ETag, and swaps only
        /// the value. LastUpdated, Size, LastUsed and ETag are the only settable fields, so a new
        /// value that should change them needs them set afterwards.
        /// </summary>
        public BasicCacheItem(ISydenorCacheItem oldItem, T value)
        {
            this.Id = oldItem.Id;
            this.LocalStoreId = oldItem.LocalStoreId;
            this.CreatedAt = oldItem.CreatedAt;
            this.LastUpdated = oldItem.LastUpdated;
            this.LifeTime = oldItem.LifeTime;
            this.ValidityTime = oldItem.ValidityTime;
            this.Size = oldItem.Size;
            this.LastUsed = oldItem.LastUsed;
            this.ETag = oldItem.ETag;

            this.value = value;
        }

        public T Get()
        {
            return value;
        }

        public string Id { get; }
        public string LocalStoreId { get; }
        public DateTimeOffset CreatedAt { get; }
        public DateTimeOffset LastUpdated { get; set; }
        public long Size { get; set; }
        public DateTimeOffset LastUsed { get; set; }
        public TimeSpan LifeTime { get; }
        public TimeSpan ValidityTime { get; }
        public string ETag { get; set; }
    }
}
