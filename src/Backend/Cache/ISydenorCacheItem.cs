/*
 * Metadata for one cached entry: ids, creation, update and use times, size, lifetime, validity
 * time and ETag; LastUpdated, Size, LastUsed and ETag are settable.
 */
namespace Sydenor.Backend.Cache
{
    using System;

    public interface ISydenorCacheItem
    {
        string Id { get; }

        string LocalStoreId { get; }


        DateTimeOffset CreatedAt { get; }
        DateTimeOffset LastUpdated { get; set; }

        long Size { get; set; }

        DateTimeOffset LastUsed { get; set; }


        TimeSpan LifeTime { get; }
        TimeSpan ValidityTime { get; }

        string ETag { get; set; }
    }
}
