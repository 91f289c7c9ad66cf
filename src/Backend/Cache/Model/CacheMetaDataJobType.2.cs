namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// Operations carried by a metadata job.
    /// </summary>
    internal enum CacheMetaDataJobType
    {
        AddOrUpdate,
        Delete,
        QueryItem
    }
}
