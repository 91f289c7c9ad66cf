namespace Sydenor.Backend.Cache.Model
{
    /// <summary>
    /// Operations carried by a metadata job.
    /// AddOrUpdate and Delete are manipulation jobs; QueryItem is the only lookup.
    /// </summary>
    internal enum CacheMetaDataJobType
    {
        AddOrUpdate,
        Delete,
        QueryItem
    }
}
